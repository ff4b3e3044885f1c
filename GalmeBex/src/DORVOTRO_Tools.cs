using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.IO;
using System.Windows.Forms;
using System.Globalization;
using System.Security.Cryptography;

namespace GalmeBex
{
    public partial class DORVOTRO_Tools
    {
        public event BeforeUpdateDataBaseEventHandler BeforeUpdateDataBase;
        protected virtual void OnBeforeUpdateDataBase(BeforeUpdateDataBaseArgs e)
        {
            if (BeforeUpdateDataBase != null)
                BeforeUpdateDataBase(this, e);
        }
        ///<summary>
        ///<para>OA аргатмалар база маълумотларини яратиш хлосса</para>
        ///<para>(PELVITIX Application database classe)</para>
        ///</summary>
        public int ErrorNumber = 0;
        bool EvaluationCopy = true;// Агар ушбу қиймат TRUE ҳолатда бўлса унда тизим OLE DB Driveriga эга бўлган MS SQL Server серверига ulanishga ruxsat бермайди (If value is TRUE connection to MS SQL SERVER is not allowed)
        public string ErrorDescription = "";
        public string ErrorCommand = "";
        DateTime _HASPDate = DateTime.MinValue;
        private DPCCstruct _DPCC;
        DataTable DTFordecimalSeparator = new DataTable();
        public string DecimalSeparator = "";
        string groupSeparator = "";
        string negativeSign = "";
        string OwnerApp = "Dorvotro@1992";
        public DORVOTRO_Tools()
        {
            // Group separator and negative sign come from the UI culture's NumberFormat, while
            // DecimalSeparator comes from real formatted output in the constructor below.
            System.Globalization.NumberFormatInfo numberFormatInfo = System.Globalization.CultureInfo.CurrentUICulture.NumberFormat;
            DTFordecimalSeparator.Columns.Add("DoubleField", typeof(double));
            DTFordecimalSeparator.Rows.Add(1.2);
            // Formats 1.2 through a DataTable cell and takes the second character, so the
            // separator matches how the runtime actually prints doubles: "1.2" gives "." and "1,2"
            // gives ",".
            DecimalSeparator = DTFordecimalSeparator.Rows[0][0].ToString().Substring(1, 1);
            groupSeparator = numberFormatInfo.NumberGroupSeparator;
            negativeSign = numberFormatInfo.NegativeSign;
        }
        public void SaveDataToDatabasestructClear(SaveDataToDatabasestruct pSaveDataToDatabasestruct)
        {
            pSaveDataToDatabasestruct.TableName = null;
            pSaveDataToDatabasestruct.ID_FieldName = null;
            pSaveDataToDatabasestruct.ORDERBY_String = null;
            pSaveDataToDatabasestruct.WHERE_String = null;
            pSaveDataToDatabasestruct.GROUPBY_String = null;
            pSaveDataToDatabasestruct.TableIsNotForUpdate = false;
            pSaveDataToDatabasestruct.SQL_SELECT_String = null;
            pSaveDataToDatabasestruct.SELECT_TOP_RecordsCount = 0;
            pSaveDataToDatabasestruct.SaveRecordLog = false;
            pSaveDataToDatabasestruct.PermissionWHERE_String = null;
            pSaveDataToDatabasestruct.ViewForPermission = null;
        }
        public void SaveDataToDatabasestructClear(SaveDataToDatabasestruct[] pSaveDataToDatabasestruct)
        {
            for (int i = 0; i < pSaveDataToDatabasestruct.Length; i++)
            {
                SaveDataToDatabasestructClear(pSaveDataToDatabasestruct[i]);
            }
        }
        void cleareErrorProps()
        {
            ErrorNumber = 0;
            ErrorDescription = "";
            ErrorCommand = "";
        }
        public void ClearError()
        {
            cleareErrorProps();
        }
        /// <summary>
        /// <para>Mavjud SQL server bilan bog'lanish </para> (Connecting to MS SQL server using aAccess provider)
        /// </summary>
        /// <param name="pDBConnection">
        /// <para>Yaratilgan ulanish DataBaseConnection kontekstining qiymati birinchi pDBConnection!=null bo'lishi kerak. </para>
        /// <para>(DataBaseConnection context)</para>
        /// </param> 
        /// <returns>
        /// <para>Agar ulanish o'rnatilsa qiymat True, aksincha False qaytaradi. </para>
        /// </returns>
        /// <remarks>
        /// </remarks>
        public bool DatabaseConnection(ref System.Data.SqlClient.SqlConnection pDBConnection, string SQLServer, bool UseWindowsAuthentication, string DatabaseUserName, string DatabaseUserPassword, string DatabaseName, int ConnectionTimeout)
        {
            // Both branches return false, so SQL Server connections through this overload never
            // succeed. Only the evaluation build sets an error.
            if (EvaluationCopy)
            {
                // В настоящее время Вам доступно только подключение к файлу data.sdf. 
                ErrorDescription = "MS SQL connection is not allowed!";
                ErrorNumber = 51205;
                return false;
            }
            else
                return false;
        }
        public bool DatabaseConnection(ref System.Data.SqlServerCe.SqlCeConnection pDBCeConnection, string DatabaseName, int MaxDatabaseSize = 4091, int MaxBufferSize = 0)
        {
            // The key session is logged out only when the old connection was open or still
            // connecting, the new name has no upper-case marker, and this is not the evaluation
            // build. Other connections are closed without touching the key.
            if (pDBCeConnection.State == ConnectionState.Connecting || pDBCeConnection.State == ConnectionState.Open)
                // Проверка на наличии сетевой защиты
                if (((DatabaseName.IndexOf(OwnerApp.ToUpper()) == -1) && (!EvaluationCopy)))
                    HASP_Tools.HASP_LogOut();
            // The passed connection is always closed, even when it was already closed, so the
            // caller's object never stays open when the method returns false.
            pDBCeConnection.Close();
            // Names that contain the upper-case OwnerApp marker skip the key login and the
            // programming-licence check below. All other names must pass them before the file is
            // opened.
            if (DatabaseName.IndexOf(OwnerApp.ToUpper()) == -1)
            {// Data.sdf регистрируем дефолтовую   ключ   
                try
                {
                    if (!EvaluationCopy)
                    {
                        // The date is reset before login, so a failed login leaves HASPDate at
                        // MinValue instead of an older key date.
                        _HASPDate = DateTime.MinValue;
                        // Remote is "1" only when the exact-case OwnerApp marker is absent from
                        // the name. Inside this branch the upper-case marker is already known to
                        // be absent.
                        HASP_Tools.Remote = DatabaseName.IndexOf(OwnerApp) == -1 ? "1" : "";
                        if (!HASP_Tools.HASP_LogIn())
                        {
                            ErrorDescription = HASP_Tools.ErrorDescription;
                            ErrorCommand = HASP_Tools.ErrorCommand;
                            ErrorNumber = HASP_Tools.ErrorNumber;
                            return false;
                        }
                        else
                            _HASPDate = HASP_Tools.HASPDate;
                    }
                    else
                    {
                        // In the evaluation build the date is simply now, and the result of
                        // HASP_LogIn(true) is not checked.
                        _HASPDate = DateTime.Now;
                        HASP_Tools.HASP_LogIn(true);
                    }
                }
                catch (Exception err)
                {
                    // Any exception from the key login sets 51108 and returns false before the
                    // licence check.
                    ErrorNumber = 51108;
                    ErrorDescription = err.Message;
                    return false;
                }
                // A programming licence value other than 1 makes the method return false with no
                // new error number or text. Callers then still see whatever error was set before.
                if (DatabaseName.IndexOf(OwnerApp) == -1 && HASP_Tools.LicenseProgramming != 1)
                {
                    return false;
                }
            }
            // The marker is removed in both exact and upper case, so the file opened is the plain
            // name. For example, "ShopDorvotro@1992" opens "Shop".
            if (!LocalDatabaseConnection(ref pDBCeConnection, DatabaseName.Replace(OwnerApp, "").Replace(OwnerApp.ToUpper(), ""), MaxDatabaseSize, MaxBufferSize))
                return false;
            return true;
        }
        public LicenseCurrencyTypeENUM LicenseType
        {
            get
            {
                return HASP_Tools.LicenseType;
            }
        }
        public int LicenseManufacturing
        {
            get
            {
                return HASP_Tools.LicenseManufacturing;
            }
        }
        public int LicenseManagerialAccounting
        {
            get
            {
                return HASP_Tools.LicenseManagerialAccounting;
            }
        }
        public int LicenseProgramming
        {
            get
            {
                return HASP_Tools.LicenseProgramming;
            }
        }
        public int LicenseCreateTablesAndViews
        {
            get
            {
                return HASP_Tools.LicenseCreateTablesAndViews;
            }
        }
        public DateTime HASPDate
        {
            // Returns MinValue until a connection attempt sets it, and after a failed key login.
            get
            {
                return _HASPDate;
            }
        }
        /// <summary>
        /// <para>Password kiritilmasdan форма базани очувчи фукнция </para>
        /// </summary>
        /// <param name="DatabaseName">
        /// <para>Mavjud bazanyimiz nomi </para>
        /// </param> 
        /// <param name="User">
        /// <para>Tanlovchi user nomi </para>
        /// </param>
        /// <param name="InterfaceDBCeConnection">
        /// <para>База дескриптори б </para>
        /// </param>
        /// <returns>
        /// <para>Агар password керак бўлмаса TRUE қиймат қайтарилади, aksincha FALSE </para>
        /// </returns>
        /// <remarks>
        /// </remarks>
        public bool ForceOpenDB_WithoutPasswordForm(string DatabaseName, string User, System.Data.SqlServerCe.SqlCeConnection InterfaceDBCeConnection, string ApplicationPath)
        {
            // ApplicationPath must not be null here. Only "" selects the current directory.
            string path = System.IO.Directory.GetCurrentDirectory();
            if (ApplicationPath != "")
                path = ApplicationPath;
            // Counts .sdf files under ApplicationPath\Data, or under the current directory when
            // ApplicationPath is empty. More than one file always forces the password form. Zero
            // files lets the check continue.
            string[] files = System.IO.Directory.GetFiles(path + @"\Data\", "*.sdf");
            if (files.Length > 1)
                return false;
            try
            {
                // Any stored network database, or any failure reading NetworkDataBases, means the
                // password form is required.
                SqlCeDataAdapter SqlCeDataAdapterObject = new SqlCeDataAdapter("SELECT COUNT(*) FROM NetworkDataBases", InterfaceDBCeConnection);
                new SqlCeCommandBuilder(SqlCeDataAdapterObject);
                using (DataTable DT = new DataTable())
                {
                    SqlCeDataAdapterObject.Fill(DT);
                    if (DT.Rows.Count == 0)
                        return false;
                    if (int.Parse(DT.Rows[0][0].ToString()) != 0)
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            SqlCeConnection LocalDatabaseCeConnection = new SqlCeConnection();
            // LocalDatabaseConnection resolves a bare name under the current directory's Data
            // folder, not under ApplicationPath.
            if (!LocalDatabaseConnection(ref LocalDatabaseCeConnection, DatabaseName))
            {
                LocalDatabaseCeConnection.Close();
                LocalDatabaseCeConnection.Dispose();
                return false;
            }
            int UsersCount = int.Parse(GetValue(" COUNT(*) ", "[OA_Users]", "", LocalDatabaseCeConnection, 0, null).ToString());
            // More than one user row always requires a password, whichever user was passed.
            if (UsersCount > 1)
            {
                LocalDatabaseCeConnection.Close();
                LocalDatabaseCeConnection.Dispose();
                return false;
            }
            //Закодированное слово пароля
            byte[] PasswordBinary = GetValueBinary("[Password]", "[OA_Users]", "[UserName]=N'" + (User ?? "").Replace("'", "''") + "'", LocalDatabaseCeConnection, 0, null);
            // The password may be skipped in three cases: no row for the user, an empty stored
            // value, or a value that decrypts to "". Only a non-empty decrypted password returns
            // false.
            if (PasswordBinary == null)
            {
                LocalDatabaseCeConnection.Close();
                LocalDatabaseCeConnection.Dispose();
                return true;
            }
            if (PasswordBinary.Length == 0)
            {
                LocalDatabaseCeConnection.Close();
                LocalDatabaseCeConnection.Dispose();
                return true;
            }
            string PasswordString = DecreptPassword(PasswordBinary);
            if (PasswordString == "")
            {
                LocalDatabaseCeConnection.Close();
                LocalDatabaseCeConnection.Dispose();
                return true;
            }
            // This path disposes without an explicit Close. The other exits call both.
            LocalDatabaseCeConnection.Dispose();
            return false;
        }
        /// <summary>
        /// <para>Локал форма базадан юзерларни олиш функцияси </para>
        /// </summary>
        /// <param name="DatabaseName">
        /// <para>Mavjud bazanyimiz nomi </para>
        /// </param> 
        /// <param name="UsersDT">
        /// <para>Юзерлар рўйҳати </para>
        /// </param>
        /// <returns>
        /// <para>Агар юзерлар топилса TRUE қиймат қайтарилади, акс холда FALSE </para>
        /// </returns>
        /// <remarks>
        /// </remarks>
        public bool GetUsers(string DatabaseName, ref DataTable UsersDT, int MaxDatabaseSize = 4091, int MaxBufferSize = 0)
        {
            SqlCeConnection LocalDatabaseCeConnection = new SqlCeConnection();
            if (!LocalDatabaseConnection(ref LocalDatabaseCeConnection, DatabaseName, MaxDatabaseSize, MaxBufferSize))
            {
                LocalDatabaseCeConnection.Dispose();
                return false;
            }
            // ShowUser is an optional column. When it exists, only rows with a non-null, non-zero
            // value are listed. Older databases without it list every enabled user.
            if (DBTableFieldExists("OA_Users", "ShowUser", LocalDatabaseCeConnection, null))
                FillDataTableFromDatabase("SELECT [UserName] FROM [OA_Users] WHERE ([Disable] IS NULL OR [Disable]=0) AND ([ShowUser] IS NOT NULL AND [ShowUser]<>0)", UsersDT, LocalDatabaseCeConnection, 0, null);
            else
                FillDataTableFromDatabase("SELECT [UserName] FROM [OA_Users] WHERE ([Disable] IS NULL OR [Disable]=0) ", UsersDT, LocalDatabaseCeConnection, 0, null);// это пользователи базы
            LocalDatabaseCeConnection.Close();
            LocalDatabaseCeConnection.Dispose();
            return true;
        }
        /// <summary>
        /// Checks existence through INFORMATION_SCHEMA.COLUMNS on whichever connection is given.
        /// Table and field names are inserted unescaped, so they must not contain quotes.
        /// </summary>
        private bool DBTableFieldExists(string TableName, string FieldName, SqlCeConnection DBCeConnection, SqlConnection DBConnection)
        {
            // Функция определяет существует ли заданное поле в таблице
            int ColumCount = GetIntValue(GetValue("SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE table_name = '" + TableName +
                "' AND column_name = '" + FieldName + "'", DBCeConnection, DBConnection, 0, null, null));
            if (ColumCount != 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// <para>MS SQL SERVER дан юзерларни олиш функцияси </para>
        /// </summary>
        /// <param name="UsersDT">
        /// <para>Юзерлар рўйҳати </para>
        /// </param>
        /// <returns>
        /// <para>Агар юзерлар топилса TRUE қиймат қайтарилади, акс холда FALSE </para>
        /// </returns>
        /// <remarks>
        /// </remarks>
        public bool GetUsers(string SQLServer, bool UseWindowsAuthentication, string DatabaseUserName, string DatabaseUserPassword, string DatabaseName, int ConnectionTimeout, ref DataTable UsersDT)
        {
            SqlConnection DBConnection = new SqlConnection();
            if (!LocalDatabaseConnection(ref DBConnection, SQLServer, UseWindowsAuthentication, DatabaseUserName, DatabaseUserPassword, DatabaseName, ConnectionTimeout))
            {
                DBConnection.Dispose();
                return false;
            }
            if (DBTableFieldExists("OA_Users", "ShowUser", null, DBConnection))
                FillDataTableFromDatabase("SELECT [UserName] FROM [OA_Users] WHERE ([Disable] IS NULL OR [Disable]=0) AND ([ShowUser] IS NOT NULL AND [ShowUser]<>0)", UsersDT, DBConnection, ConnectionTimeout, null);
            else
                FillDataTableFromDatabase("SELECT [UserName] FROM [OA_Users] WHERE [Disable] IS NULL OR [Disable]=0", UsersDT, DBConnection, ConnectionTimeout, null);// это пользователи базы
            DBConnection.Close();
            DBConnection.Dispose();
            return true;
        }
        /// <summary>
        /// <para>LocalConnectionni tuzuvchi classe  </para>
        /// </summary>
        /// <param name="pDBCeConnection">
        /// <para>Yaratilgan ulanish (LocalDatabaseConnection kontekstining qiymati. </para>
        /// </param> 
        /// <param name="DatabaseName">
        /// <para>Mavjud bazanyimiz nomi. </para>
        /// </param>
        /// <returns>
        /// <para>Agar ulanish o'rnatilsa qiymat True, aksincha False qaytaradi. </para>
        /// </returns>
        /// <remarks>
        /// </remarks>
        private bool LocalDatabaseConnection(ref System.Data.SqlServerCe.SqlCeConnection pDBCeConnection, string DatabaseName, int MaxDatabaseSize = 4091, int MaxBufferSize = 0)
        {
            // Stays "" if path handling throws, so the error text then shows an empty Data Source.
            string LocalFullName = "";
            try
            {
                // A name with no directory part becomes CurrentDirectory\Data\<name>.sdf. A name
                // with a directory is used as given, without adding an extension.
                if (Path.GetDirectoryName(System.Data.SqlServerCe.SqlCeConnection.MapPath(DatabaseName)) == "")// Файл без пути
                    LocalFullName = Directory.GetCurrentDirectory() + @"\Data\" + DatabaseName + ".sdf";
                else
                    LocalFullName = DatabaseName;
                // A missing file is reported as 51105, with the full path as the description,
                // before any connection is built.
                if (!File.Exists(System.Data.SqlServerCe.SqlCeConnection.MapPath(LocalFullName)))
                {
                    ErrorNumber = 51105;
                    ErrorDescription = LocalFullName;
                    return false;
                }
                // A size of 0 falls back to 4091, and a buffer size of 0 leaves the option out.
                // For example, ("a", 0, 0) gives "Data Source = ...\Data\a.sdf; Max Database Size
                // = 4091".
                pDBCeConnection = new System.Data.SqlServerCe.SqlCeConnection("Data Source = " + LocalFullName + "; Max Database Size = " + (MaxDatabaseSize == 0 ? "4091" : MaxDatabaseSize.ToString()) + (MaxBufferSize == 0 ? "" : "; Max Buffer Size = " + MaxBufferSize.ToString()));
                pDBCeConnection.Open();
            }
            catch (SqlCeException e)
            {
                // The size-limit case is recognised only by this English substring in the first
                // error message. A localised provider message falls into 51106 instead.
                if (e.Errors[0].Message.IndexOf("maximum database size") != -1)
                {
                    ErrorNumber = 51200;
                    // The <T>…</T> fragments mark text pieces and are kept as they are in the
                    // description.
                    ErrorDescription = "<T>Increase maximum database size in system temporary options</T> <T>section</T> [CurrentDB], <T>key</T> [MaxDatabaseSize]. <T>Or convert database into network database.</T>\n" + e.Errors[0].Message + "\r\nData Source = " + LocalFullName;

                }
                else
                {
                    ErrorNumber = 51106;
                    ErrorDescription = e.Errors[0].Message + "\r\nData Source = " + LocalFullName;
                }
                return false;
            }
            catch (Exception err)
            {
                ErrorNumber = 51109;
                ErrorDescription = err.Message;
                return false;
            }
            return true;
        }
        /// <summary>
        /// <para>MS SQL Server bilan ulanishni tuzuvchi classe  </para>
        /// </summary>
        /// <param name="pDBConnection">
        /// <para>Yaratilgan ulanish DataBaseConnection kontekstining qiymati birinchi pDBConnection!=null bo'lishi kerak. </para>
        /// <para>(DataBaseConnection context) </para>
        /// </param> 
        /// <param name="SQLServer">
        /// <para>MS SQL Server nomi. </para>
        /// </param>
        /// <param name="UseWindowsAuthentication">
        /// <para>MS SQL Serverga Windows authentifikatsiya ishlatiladimi. </para>
        /// </param>
        /// <param name="DatabaseUserName">
        /// <para>MS SQL server userining nomi </para>
        /// </param>
        /// <param name="DatabaseUserPassword">
        /// <para>MS SQL server userining password </para>
        /// </param>
        /// <param name="DatabaseName">
        /// <para>MS SQL server database nomi </para>
        /// </param>
        /// <param name="ConnectionTimeout">
        /// <para>MS SQL server ulanish vaqti </para>
        /// </param>
        /// <returns>
        /// <para>Agar ulanish o'rnatilsa qiymat True, aksincha False qaytaradi. </para>
        /// </returns>
        /// <remarks>
        /// </remarks>
        private bool LocalDatabaseConnection(ref System.Data.SqlClient.SqlConnection pDBConnection, string SQLServer, bool UseWindowsAuthentication, string DatabaseUserName, string DatabaseUserPassword, string DatabaseName, int ConnectionTimeout)
        {
            try
            {
                // User id and password are always written, even when Trusted_Connection=yes is
                // set. Values are concatenated unescaped, so a ';' inside them changes the
                // connection string.
                pDBConnection.ConnectionString = "user id=" + DatabaseUserName + "; password=" + DatabaseUserPassword + "; server=" + SQLServer + "; " + (UseWindowsAuthentication ? "Trusted_Connection=yes; " : "Trusted_Connection=no; ") +
                    "database=" + DatabaseName + "; connection timeout=" + ConnectionTimeout.ToString();
                pDBConnection.Open();
            }
            catch (System.Data.SqlClient.SqlException drError)
            {
                System.Data.SqlClient.SqlErrorCollection dataError = drError.Errors;
                ErrorDescription = "";
                // Every SqlError is appended in order as AnalizwError output followed by "[number]
                // message". ErrorNumber is 51107 whenever at least one error is present.
                foreach (System.Data.SqlClient.SqlError de in dataError)
                {
                    ErrorDescription = ErrorDescription + AnalizwError(de.Number, de.Message, DatabaseName, null, null, null, 0) + "[" + de.Number + "] " + de.Message;
                    ErrorNumber = 51107;
                }
                return false;
            }
            catch (Exception err)
            {
                ErrorNumber = 51109;
                ErrorDescription = err.Message;

                return false;
            }
            return true;
        }
        /// <summary>
        /// <para>Гуруҳлаш учун режимдаги маълумотлар ёзувини шакллантириш </para>
        /// <para>(Construct SQL for view) </para>
        /// </summary>
        /// <param name="DBConnection">
        /// <para>Yaratilgan ulanish DataBaseConnection kontekstining qiymati birinchi pDBConnection!=null bo'lishi kerak. </para>
        /// <para>(DataBaseConnection context) </para>
        /// </param> 
        /// <param name="DBCeConnection">
        /// <para>Yaratilgan ulanish DataBaseConnection kontekstining qiymati birinchi pDBConnection!=null bo'lishi kerak. </para>
        /// <para>(DataBaseConnection context) </para>
        /// </param> 
        /// <param name="TableName">
        /// <para>Jadval nomi(Table name). </para>
        /// </param>
        /// <param name="CommandTimeout">
        /// <para>So'rov javobi kutish vaqti (Command timeout). </para>
        /// </param>
        /// <param name="oCeTrans">
        /// <para>Mahalliy DataBaseConnection uchun SQL tranzaksiya kiritilgan xolati qiymati. </para>
        /// <para>(SqlTransaction context in case of Local DataBaseConnection) </para>
        /// </param> 
        /// <param name="oTrans">
        /// <para>MS SQL Server bilan ulanish yaratilganda SQL tranzaksiya kiritilgan xolati qiymati. </para>
        /// <para>(SqlTransaction context in case of DataBaseConnection) </para>
        /// </param> 
        /// <returns>
        /// <para>So'rov yozuvini qaytaradi </para>
        /// </returns>
        /// <remarks>
        /// </remarks>
        public string ConstructSQLForView(string ViewName, string TableName, string IDFiledName, SqlCeConnection DBCeConnection, SqlConnection DBConnection, int CommandTimeout, SqlCeTransaction oCeTrans, SqlTransaction oTrans, string AdditionalFirlds = "")
        {
            // Loads the stored field rows of the named view, with the view name escaped as an N''
            // literal, and builds the SELECT from them.
            DataTable FieldDescription = new DataTable();
            FillDataTableFromDatabase("SELECT * FROM [OA_ViewFields] WHERE [OA_ViewsID] IN (SELECT [OA_ViewsID] FROM [OA_Views] WHERE [ViewName]=N'" + (ViewName ?? "").Replace("'", "''") + "')", FieldDescription, DBCeConnection, DBConnection, CommandTimeout, oCeTrans, oTrans);
            string returnValue = "";
            if (FieldDescription != null)
            {
                // The compact connection wins when both are open. With neither open the result is
                // "".
                if (DBCeConnection != null && DBCeConnection.State == ConnectionState.Open)
                {
                    returnValue = ConstructSQLForView(TableName, IDFiledName, FieldDescription, null, DBCeConnection, true, 0, oCeTrans, null, AdditionalFirlds);
                }
                else if (DBConnection != null && DBConnection.State == ConnectionState.Open)
                {
                    returnValue = ConstructSQLForView(TableName, IDFiledName, FieldDescription, DBConnection, null, false, CommandTimeout, null, oTrans, AdditionalFirlds);
                }
            }
            FieldDescription.Dispose();
            return returnValue;
        }
        /// <summary>
        /// <para>Гуруҳлаш учун режимдаги маълумотлар ёзувини шакллантириш </para>
        /// <para>(Construct SQL for view) </para>
        /// </summary>
        /// <param name="TableName">
        /// <para>Jadval nomi(Table name). </para>
        /// </param>
        /// <param name="FieldDescription">
        /// <para>Майдонларнинг тузилиш тавсифи </para>
        /// </param> 
        /// <param name="IDFiledName">
        /// <para>INSERT учун Identitinin номмаси </para>
        /// <para>Name the identity for INSERT </para>
        /// </param> 
        /// <param name="DBConnection">
        /// <para>Yaratilgan ulanish DataBaseConnection kontekstining qiymati birinchi pDBConnection!=null bo'lishi kerak. </para>
        /// <para>(DataBaseConnection context) </para>
        /// </param> 
        /// <param name="DBCeConnection">
        /// <para>Yaratilgan ulanish DataBaseConnection kontekstining qiymati birinchi pDBConnection!=null bo'lishi kerak. </para>
        /// <para>(DataBaseConnection context) </para>
        /// </param> 
        /// <param name="CommandTimeout">
        /// <para>So'rov javobi kutish vaqti (Command timeout). </para>
        /// </param>
        /// <param name="oCeTrans">
        /// <para>Mahalliy DataBaseConnection uchun SQL tranzaksiya kiritilgan xolati qiymati. </para>
        /// <para>(SqlTransaction context in case of Local DataBaseConnection) </para>
        /// </param> 
        /// <param name="oTrans">
        /// <para>MS SQL Server bilan ulanish yaratilganda SQL tranzaksiya kiritilgan xolati qiymati. </para>
        /// <para>(SqlTransaction context in case of DataBaseConnection) </para>
        /// </param> 
        /// <returns>
        /// <para>So'rov yozuvini qaytaradi </para>
        /// </returns>
        /// <remarks>
        /// </remarks>
        public string ConstructSQLForView(string TableName, string IDFiledName, DataTable FieldDescription, SqlCeConnection DBCeConnection, SqlConnection DBConnection, int CommandTimeout, SqlCeTransaction oCeTrans, SqlTransaction oTrans, string AdditionalFirlds = "")
        {
            // Dispatches on whichever connection is open, compact first. It returns "" when
            // neither is open.
            if (DBCeConnection != null && DBCeConnection.State == ConnectionState.Open)
            {
                return ConstructSQLForView(TableName, IDFiledName, FieldDescription, null, DBCeConnection, true, 0, oCeTrans, null, AdditionalFirlds);
            }
            else if (DBConnection != null && DBConnection.State == ConnectionState.Open)
            {
                return ConstructSQLForView(TableName, IDFiledName, FieldDescription, DBConnection, null, false, CommandTimeout, null, oTrans, AdditionalFirlds);
            }
            return "";
        }
        /// <summary>
        /// <para>Гуруҳлаш учун режимдаги маълумотлар ёзувини шакллантириш </para>
        /// <para>(Construct SQL for view) </para>
        /// </summary>
        /// <param name="TableName">
        /// <para>Jadval nomi(Table name). </para>
        /// </param>
        /// <param name="FieldDescription">
        /// <para>Майдонларнинг тузилиш тавсифи </para>
        /// </param> 
        /// <param name="IDFiledName">
        /// <para>INSERT учун Identitinin номмаси </para>
        /// <para>Name the identity for INSERT </para>
        /// </param> 
        /// <param name="DBConnection">
        /// <para>Yaratilgan ulanish DataBaseConnection kontekstining qiymati birinchi pDBConnection!=null bo'lishi kerak. </para>
        /// <para>(DataBaseConnection context) </para>
        /// </param> 
        /// <param name="CommandTimeout">
        /// <para>So'rov javobi kutish vaqti (Command timeout). </para>
        /// </param>
        /// <param name="oTrans">
        /// <para>MS SQL Server bilan ulanish yaratilganda SQL tranzaksiya kiritilgan xolati qiymati. </para>
        /// <para>(SqlTransaction context in case of DataBaseConnection) </para>
        /// </param> 
        /// <returns>
        /// <para>So'rov yozuvini qaytaradi </para>
        /// </returns>
        /// <remarks>
        /// </remarks>
        public string ConstructSQLForView(string TableName, string IDFiledName, DataTable FieldDescription, SqlConnection DBConnection, int CommandTimeout, SqlTransaction oTrans, string AdditionalFirlds = "")
        {
            return ConstructSQLForView(TableName, IDFiledName, FieldDescription, DBConnection, null, false, CommandTimeout, null, oTrans, AdditionalFirlds);
        }
        /// <summary>
        /// <para>Гуруҳлаш учун режимдаги маълумотлар ёзувини шакллантириш </para>
        /// <para>(Construct SQL for view) </para>
        /// </summary>
        /// <param name="DBCeConnection">
        /// <para>Yaratilgan ulanish DataBaseConnection kontekstining qiymati birinchi pDBConnection!=null bo'lishi kerak. </para>
        /// <para>(DataBaseConnection context) </para>
        /// </param> 
        /// <param name="TableName">
        /// <para>Jadval nomi(Table name). </para>
        /// </param>
        /// <param name="oCeTrans">
        /// <para>Mahalliy DataBaseConnection uchun SQL tranzaksiya kiritilgan xolati qiymati. </para>
        /// <para>(SqlTransaction context in case of Local DataBaseConnection) </para>
        /// </param> 
        /// <returns>
        /// <para>So'rov yozuvini qaytaradi </para>
        /// </returns>
        /// <remarks>
        /// </remarks>
        public string ConstructSQLForView(string TableName, string IDFiledName, DataTable FieldDescription, SqlCeConnection DBCeConnection, SqlCeTransaction oCeTrans, string AdditionalFirlds = "")
        {
            return ConstructSQLForView(TableName, IDFiledName, FieldDescription, null, DBCeConnection, true, 0, oCeTrans, null, AdditionalFirlds);
        }
        /// <summary>
        /// <para>Гуруҳлаш учун режимдаги маълумотлар ёзувини шакллантириш </para>
        /// <para>(Construct SQL for view) </para>
        /// </summary>
        /// <param name="TableName">
        /// <para>Jadval nomi(Table name). </para>
        /// </param>
        /// <param name="FieldDescription">
        /// <para>Майдонларнинг тузилиш тавсифи </para>
        /// </param> 
        /// <param name="IDFiledName">
        /// <para>INSERT учун Identitinin номмаси </para>
        /// <para>Name the identity for INSERT </para>
        /// </param> 
        /// <param name="DBConnection">
        /// <para>Yaratilgan ulanish DataBaseConnection kontekstining qiymati birinchi pDBConnection!=null bo'lishi kerak. </para>
        /// <para>(DataBaseConnection context) </para>
        /// </param> 
        /// <param name="DBCeConnection">
        /// <para>Yaratilgan ulanish DataBaseConnection kontekstining qiymati birinchi pDBConnection!=null bo'lishi kerak. </para>
        /// <para>(DataBaseConnection context) </para>
        /// </param> 
        /// <param name="IsDBCe">
        /// <para>Ishlatilayotgan ulanish tipi. </para>
        /// <para>(True in case of Local DataBase) </para>
        /// </param>
        /// <param name="CommandTimeout">
        /// <para>So'rov javobi kutish vaqti (Command timeout). </para>
        /// </param>
        /// <param name="oCeTrans">
        /// <para>Mahalliy DataBaseConnection uchun SQL tranzaksiya kiritilgan xolati qiymati. </para>
        /// <para>(SqlTransaction context in case of Local DataBaseConnection) </para>
        /// </param> 
        /// <param name="oTrans">
        /// <para>MS SQL Server bilan ulanish yaratilganda SQL tranzaksiya kiritilgan xolati qiymati. </para>
        /// <para>(SqlTransaction context in case of DataBaseConnection) </para>
        /// </param> 
        /// <returns>
        /// <para>So'rov yozuvini qaytaradi </para>
        /// </returns>
        /// <remarks>
        /// </remarks>
        private string ConstructSQLForView(string TableName, string IDFiledName, DataTable FieldDescription, SqlConnection DBConnection, SqlCeConnection DBCeConnection, bool IsDBCe, int CommandTimeout, SqlCeTransaction oCeTrans, SqlTransaction oTrans, string AdditionalFirlds = "")
        {
            // Brackets are stripped because the name is re-bracketed everywhere below. "[Goods]"
            // and "Goods" give the same output.
            string BaseTableName = TableName.Replace("[", "").Replace("]", "");
            DataTable TabFldDscSorted = new DataTable();
            DataTable RelTableRecSet = new DataTable();
            TabFldDscSorted = FieldDescription.Copy();
            // Sorting on a copy keeps the caller's table order untouched. Column order in the
            // SELECT follows SequenceNumber, not row order.
            TabFldDscSorted.DefaultView.Sort = "SequenceNumber";
            TabFldDscSorted = TabFldDscSorted.DefaultView.ToTable();
            // Any row with a RelatedField makes plain fields table-qualified as well, so names
            // shared with joined tables are not ambiguous.
            bool IsRelation = GetExistsRelation(FieldDescription);
            string RelationCriteria = "";
            string AliasTableName = "";
            string TableAlias = "";
            string RightJoin = "";
            int RightJoinTableCount = 0;
            string AutoIncColumn = "";
            if (IsRelation)
                CreateRelTableRecSet(RelTableRecSet);
            string SQLString = "SELECT ";
            for (int i = 0; i < TabFldDscSorted.Rows.Count; i++)
            {
                // Adds a comma before every field except the first, including after a newline
                // added by a join.
                if (SQLString != "SELECT ")
                    SQLString = SQLString + ",";
                // A row is a join field only when both RelatedTable and RelatedField are
                // non-empty. A RelatedTable alone is treated as a plain or custom field.
                if (TabFldDscSorted.Rows[i]["RelatedTable"].ToString() != "" && TabFldDscSorted.Rows[i]["RelatedField"].ToString() != "")
                {
                    RelationCriteria = TabFldDscSorted.Rows[i]["RelationCriteria"].ToString();
                    if (TabFldDscSorted.Rows[i]["IsCustom"].ToString() != "True")
                    {
                        // True means an alias for this table, root field and parent was already
                        // joined. The field then reuses it and no new join is added.
                        if (!GetTableIndex(RelTableRecSet, TabFldDscSorted, TabFldDscSorted.Rows[i]["RelatedTable"].ToString(),
                            TabFldDscSorted.Rows[i]["Field"].ToString(), ref AliasTableName, int.Parse(TabFldDscSorted.Rows[i]["ParentID"].ToString()), i))
                        {
                            // The auto-increment column of the related table is looked up only
                            // when no RelationCriteria is stored. It becomes the join key matched
                            // against the parent's Field.
                            if (RelationCriteria == "")
                            {
                                if (IsDBCe)
                                    AutoIncColumn = DBGetAutoIncColumn(TabFldDscSorted.Rows[i]["RelatedTable"].ToString(), DBCeConnection, CommandTimeout, oCeTrans);
                                else
                                    AutoIncColumn = DBGetAutoIncColumn(TabFldDscSorted.Rows[i]["RelatedTable"].ToString(), DBConnection, CommandTimeout, oTrans);
                            }
                            TableAlias = " AS [" + AliasTableName + "]";
                            // Each new join wraps the previous FROM text: the first gives "[Units]
                            // AS [Units1] RIGHT JOIN [Goods] ON ...". The second gives "[Stores]
                            // AS [Stores1] RIGHT JOIN ( <first> ) ON ...", so the base table stays
                            // the innermost operand.
                            RightJoin = "[" + TabFldDscSorted.Rows[i]["RelatedTable"].ToString() + "]" + TableAlias + " RIGHT JOIN " +
                                (RightJoinTableCount != 0 ? LineIndention(RightJoinTableCount) + " (" + RightJoin + ") " + LineIndention(RightJoinTableCount) : "[" + BaseTableName + "]" + LineIndention(RightJoinTableCount)) +
                                (RelationCriteria != "" ? "ON " + RelationCriteria : "ON " + "[" + AliasTableName + "].[" + AutoIncColumn + "]=" + "[" + GetBaseTabelName(RelTableRecSet, TabFldDscSorted, BaseTableName, int.Parse(TabFldDscSorted.Rows[i]["ParentID"].ToString())) + "].[" + TabFldDscSorted.Rows[i]["Field"] + "]");
                            // Must follow the join text, because the count decides whether the
                            // next join wraps RightJoin or starts from the base table, and it also
                            // sets the indentation.
                            RightJoinTableCount++;
                            SQLString = SQLString +
                                "\n        ";
                        }
                    }
                    else
                    {
                        // Custom related fields always get a fresh alias number, so the same table
                        // is joined again for each such row.
                        if (!GetTableIndexForCustomField(RelTableRecSet, TabFldDscSorted, TabFldDscSorted.Rows[i]["RelatedTable"].ToString(),
                            TabFldDscSorted.Rows[i]["Field"].ToString(), ref AliasTableName, int.Parse(TabFldDscSorted.Rows[i]["ParentID"].ToString()), i))
                        {
                            if (RelationCriteria == "")
                            {
                                if (IsDBCe)
                                    AutoIncColumn = DBGetAutoIncColumn(TabFldDscSorted.Rows[i]["RelatedTable"].ToString(), DBCeConnection, CommandTimeout, oCeTrans);
                                else
                                    AutoIncColumn = DBGetAutoIncColumn(TabFldDscSorted.Rows[i]["RelatedTable"].ToString(), DBConnection, CommandTimeout, oTrans);
                            }
                            TableAlias = " AS [" + AliasTableName + "]";
                            RightJoin = "[" + TabFldDscSorted.Rows[i]["RelatedTable"].ToString() + "]" + TableAlias + " RIGHT JOIN " +
                                (RightJoinTableCount != 0 ? LineIndention(RightJoinTableCount) + " (" + RightJoin + ") " + LineIndention(RightJoinTableCount) : "[" + BaseTableName + "]" + LineIndention(RightJoinTableCount)) +
                                (RelationCriteria != "" ? "ON " + RelationCriteria : "ON " + "[" + AliasTableName + "].[" + AutoIncColumn + "]=" + "[" + GetBaseTabelName(RelTableRecSet, TabFldDscSorted, BaseTableName, int.Parse(TabFldDscSorted.Rows[i]["ParentID"].ToString())) + "].[" + TabFldDscSorted.Rows[i]["Field"] + "]");
                            RightJoinTableCount++;
                            SQLString = SQLString +
                                "\n        ";
                        }
                    }
                    // The join field is selected through its alias and named by Description, for
                    // example [Units1].[Name] AS [Unit].
                    SQLString = SQLString +
                        "[" + AliasTableName + "].[" + TabFldDscSorted.Rows[i]["RelatedField"].ToString() + "] AS [" + TabFldDscSorted.Rows[i]["Description"].ToString() + "]";
                }
                else if (TabFldDscSorted.Rows[i]["IsAttachedDocument"].ToString() != "True")
                {
                    // Non-custom plain fields with Field equal to Description, and no joins in the
                    // view, are written bare. Otherwise they are qualified by the base table and
                    // aliased.
                    if (TabFldDscSorted.Rows[i]["IsCustom"].ToString() != "True")
                    {
                        if (IsRelation)
                            SQLString = SQLString +
                                "[" + BaseTableName + "].[" + TabFldDscSorted.Rows[i]["Field"] + "] AS [" + TabFldDscSorted.Rows[i]["Description"] + "]";
                        else if (TabFldDscSorted.Rows[i]["Field"].ToString().Trim() == TabFldDscSorted.Rows[i]["Description"].ToString().Trim())
                            SQLString = SQLString +
                                "[" + TabFldDscSorted.Rows[i]["Field"] + "]";
                        else
                            SQLString = SQLString +
                                "[" + BaseTableName + "].[" + TabFldDscSorted.Rows[i]["Field"] + "] AS [" + TabFldDscSorted.Rows[i]["Description"] + "]";
                    }
                    else
                    {
                        // A custom field's Field text is inserted as a raw expression, without
                        // brackets, so it may hold any SQL expression valid in the FROM context.
                        SQLString = SQLString +
                            (TabFldDscSorted.Rows[i]["Field"] + " AS [" + TabFldDscSorted.Rows[i]["Description"] + "]");
                        SQLString = SQLString + "\n        ";
                        // A custom row whose RelatedTable contains " AS " adds its own RIGHT JOIN
                        // around the current joins using its RelationCriteria. Without " AS " it
                        // adds no join.
                        if (TabFldDscSorted.Rows[i]["RelatedTable"].ToString().ToUpper().IndexOf(" AS ") != -1)
                        {
                            RightJoin = TabFldDscSorted.Rows[i]["RelatedTable"].ToString() + " RIGHT JOIN " + (RightJoinTableCount != 0 ? LineIndention(RightJoinTableCount) + " (" + RightJoin + ") " +
                            LineIndention(RightJoinTableCount) : "[" + BaseTableName + "]" + LineIndention(RightJoinTableCount)) + "ON " + TabFldDscSorted.Rows[i]["RelationCriteria"].ToString();
                            RightJoinTableCount++;
                        }
                    }
                }
                else
                {
                    // Attached-document fields are reduced to a 0/1 flag for whether the base
                    // column is NULL, so the document content is never selected.
                    SQLString = SQLString +
                                "CASE WHEN [" + BaseTableName + "].[" + TabFldDscSorted.Rows[i]["Field"] + "] IS NULL THEN 0 ELSE 1 END AS [" + TabFldDscSorted.Rows[i]["Description"] + "]";
                }
            }
            // With no joins the FROM clause is just the base table. AdditionalFirlds is appended
            // raw after the last field, so it must begin with its own comma.
            if (RightJoin == "")
                return SQLString + AdditionalFirlds + "\nFROM [" + BaseTableName + "]";
            return SQLString + AdditionalFirlds + "\nFROM " + RightJoin;
        }
        /// <summary>
        /// Checks RelatedField only. Rows with RelatedTable but no RelatedField do not make the
        /// view relational.
        /// </summary>
        private bool GetExistsRelation(DataTable FieldDescription)
        {
            for (int i = 0; i < FieldDescription.Rows.Count; i++)
            {
                if (FieldDescription.Rows[i]["RelatedField"].ToString() != "")
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Reusing a table that already has columns just drops its rows, so alias numbering
        /// restarts at 1.
        /// </summary>
        private void CreateRelTableRecSet(DataTable RelTableRecSet)
        {
            if (RelTableRecSet.Columns.Count > 0)
            {
                RelTableRecSet.Clear();
                return;
            }
            RelTableRecSet.Columns.Add("RelatedTable", typeof(string));
            RelTableRecSet.Columns.Add("Field", typeof(string));
            RelTableRecSet.Columns.Add("Number", typeof(int));
            RelTableRecSet.Columns.Add("ParentID", typeof(int));
        }
        /// <summary>
        /// Looks for an existing alias for this related table and root field, also matching
        /// ParentID when it is above 0. If none exists, it registers the next number for that
        /// table. For example, a second "Units" row gives the alias "Units2".
        /// </summary>
        private bool GetTableIndex(DataTable RelTableRecSet, DataTable FieldsRecordSet, string RelatedTable, string Field, ref string AliasTableName, int ParentID, int CurrenRowIndex)
        {
            AliasTableName = RelatedTable;
            int i = 1;
            string RootField = GetRootTableField(FieldsRecordSet, CurrenRowIndex);
            // Values go into the Select filter unescaped, so a quote in a table or field name
            // breaks the filter.
            DataRow[] Rows = RelTableRecSet.Select("[RelatedTable] = '" + RelatedTable + "' AND [Field] = '" + RootField + "'" + (ParentID > 0 ? " AND [ParentID] = " + ParentID : ""));
            if (Rows.Length > 0)
            {
                AliasTableName = RelatedTable + Rows[0]["Number"].ToString();
                return true;
            }
            Rows = RelTableRecSet.Select("[RelatedTable] = '" + RelatedTable + "'", "Number");
            // The next number is one above the highest already given to this table, so numbers
            // never repeat within one build.
            if (Rows.Length > 0)
                i = int.Parse(Rows[Rows.Length - 1]["Number"].ToString()) + 1;
            RelTableRecSet.Rows.Add(RelatedTable, RootField, i, ParentID);
            AliasTableName = RelatedTable + i.ToString();
            return false;
        }
        /// <summary>
        /// Always registers a new number and returns false, so every custom related field adds its
        /// own join alias.
        /// </summary>
        private bool GetTableIndexForCustomField(DataTable RelTableRecSet, DataTable FieldsRecordSet, string RelatedTable, string Field, ref string AliasTableName, int ParentID, int CurrenRowIndex)
        {
            AliasTableName = RelatedTable;
            int i = 1;
            DataRow[] Rows = RelTableRecSet.Select("[RelatedTable] = '" + RelatedTable + "'", "Number");
            if (Rows.Length > 0)
                i = int.Parse(Rows[Rows.Length - 1]["Number"].ToString()) + 1;
            RelTableRecSet.Rows.Add(RelatedTable, "", i, ParentID);
            AliasTableName = RelatedTable + i.ToString();
            return false;
        }
    }
}

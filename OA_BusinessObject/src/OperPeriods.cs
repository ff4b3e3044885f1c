/*
 * Loads, lists, validates and saves operation-period settings stored in OA_OperPeriods, each
 * attached to either a department or a user. ListFillData and ListRefresh build a display table
 * that nests users under their departments as a parent/child tree, then overlay the period
 * settings read through the view. Get, AddNew and Delete take the DataBase session and load or
 * prepare a single record into DataTable_ and the public fields. The caller edits those fields and
 * calls Update, which checks them with CheckProperties and writes them back inside a transaction.
 * AddNew and Update both first look for an existing period of the same user or department and
 * switch to updating it.
 */
using System;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
using System.Reflection;
using System.Net.NetworkInformation;
using System.Data.SqlTypes;
using GalmeBex;

namespace OA_BusinessObject
{
	/// <summary>
	/// Exposed to COM. One instance holds one record's state in its public fields between Get or
	/// AddNew and Update, so those calls must go through the same instance.
	/// </summary>
	[ComVisible(true)]
    public class OperPeriods
    {
        /// <summary>
        /// Session that supplies connections, transactions, permissions and error logging. It is
        /// set by ListFillData, Get, AddNew and Delete and used by every later call, so Update
        /// relies on one of those having run first.
        /// </summary>
        private DataBase ActiveDatabase;
        /// <summary>
        /// Decides whether Update inserts, updates or deletes. GetProperties, PrepareNewProperties
        /// and Delete set it, and GetExistsingOperPeriod switches it to update when a matching row
        /// already exists.
        /// </summary>
        public ActionTypeENUM UpdateAction;
        /// <summary>
        /// Record key exposed through ID; 0 means no stored row is loaded. Update passes it by
        /// reference to SaveOneToManyDataToDatabase.
        /// </summary>
        private int _ID;
        
        /// <summary>
        /// Owner of the period, either a department or a user. Update stores 0 as NULL, and
        /// GetExistsingOperPeriod checks the user first, so a user ID wins when both are set.
        /// </summary>
        public int OA_DepartmentsID;
        public int OA_UsersID;
        /// <summary>
        /// Period bounds. They are kept in the database only when Type is "F"; for any other type
        /// Update writes NULL for both.
        /// </summary>
        public Nullable<DateTime> DateFrom;
        public Nullable<DateTime> DateTo;
        /// <summary>
        /// One-letter period code. RealFillOperProperties maps F, U, D, W, M, Q, Y, P and the empty
        /// string to display labels.
        /// </summary>
        public string Type;
        public string ProgPeriodSQLStart;
        public string ProgPeriodSQLEnd;
        public string Comment;
        /// <summary>
        /// Per-user flag. CheckProperties rejects it on a record that has no user.
        /// </summary>
        public bool CanChangeOperationPeriod;
        /// <summary>
        /// Value of CanChangeOperationPeriod as loaded by GetProperties, so CheckProperties can
        /// refuse a non-administrator who changed it.
        /// </summary>
        private bool PrevCanChangeOperationPeriod;
        /// <summary>
        /// Filled from the joined department and user rows. UserDepartmentsID is the department of
        /// the record's user and drives the same-department rule in CheckProperties.
        /// </summary>
        public string DepartmentName;
        public int UserDepartmentsID;
        public string UserName;

        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();

        private Departments MyDepartments = new Departments();
        private Users MyUsers = new Users();

        /// <summary>
        /// Single-record table being edited. Update writes its first row and saves it.
        /// </summary>
        private DataTable DataTable_ = new DataTable();
        private DataTable DepartmentsDT = new DataTable();
        private DataTable UsersDT = new DataTable();
        private DataTable ListDataTable = new DataTable();
        /// <summary>
        /// Raw rows read through the view during ListRefresh, which FillOperPeriods and
        /// RealFillOperProperties then consume.
        /// </summary>
        private DataTable OperPeriodsListDataTable = new DataTable();

        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;

        /// <summary>
        /// Read descriptor and result holder for the list, with one slot for the view.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        public string ViewName = "ViewOA_OperPeriods";

        /// <summary>
        /// Descriptors for reading and saving one record. Slot 0 is the period table; slots 1 and 2
        /// are the related department and user rows, flagged as not for update.
        /// </summary>
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase ;
        private DataTable[] WorkingDataTable;
        public string TableName = "OA_OperPeriods";
        public string IDFieldName = "OA_OperPeriodsID";

        /// <summary>
        /// Filled by DB_BeginTransaction and handed back to the commit and rollback calls of the
        /// same operation.
        /// </summary>
        private bool IsExternalDBTransaction;




        /// <summary>
        /// Wrapper around ListFillData that returns only the list table and discards the field
        /// description. A failed read still returns a table rather than signalling failure.
        /// </summary>
        public DataTable GetDataTable(OA_BusinessObject.DataBase pActiveDataBase)
        {
            DataTable FieldDescription = new DataTable();
            DataTable ListDataTable = new DataTable();

            ListFillData(pActiveDataBase, ref ListDataTable, ref FieldDescription);
            return ListDataTable;
        }

        /// <summary>
        /// Resets the view read descriptor with no filter or ordering, then delegates to
        /// ListRefresh. FieldDescription is passed through but not filled here.
        /// </summary>
        public bool ListFillData(OA_BusinessObject.DataBase pActiveDataBase, ref System.Data.DataTable ListDataTable, ref System.Data.DataTable FieldDescription)
        {
            ActiveDatabase = pActiveDataBase;

            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];

            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            MySaveDataToDatabaseForList[0].ORDERBY_String = "";
            MySaveDataToDatabaseForList[0].WHERE_String = "";

            return ListRefresh(ref ListDataTable, ref FieldDescription);
        }


        /// <summary>
        /// Rebuilds the department/user tree in ListDataTable from the view, the departments and
        /// the users. Returns false if the view read fails.
        /// </summary>
        public bool ListRefresh(ref System.Data.DataTable ListDataTable, ref System.Data.DataTable FieldDescription)
        {

            // Columns are added only when the table arrives empty, so repeated refreshes reuse the
            // same schema.
            if (ListDataTable.Columns.Count == 0)
            {
                ListDataTable.Columns.Add("Department or user", typeof(string));
                ListDataTable.Columns.Add("Operation period", typeof(string));


                ListDataTable.Columns.Add("DateFrom", typeof(string));
                ListDataTable.Columns.Add("DateTo", typeof(string));
                ListDataTable.Columns.Add("Type", typeof(string));
                ListDataTable.Columns.Add("ProgPeriodSQLStart", typeof(string));
                ListDataTable.Columns.Add("ProgPeriodSQLEnd", typeof(string));

                // ID and ParentID are list-local tree keys generated below, not database keys.
                ListDataTable.Columns.Add("ID", typeof(int));
                ListDataTable.Columns.Add("ParentID", typeof(int));
                ListDataTable.Columns.Add(IDFieldName, typeof(int));
                ListDataTable.Columns.Add(("OA_DepartmentsID"), typeof(int));
                ListDataTable.Columns.Add("OA_DepartmentParentID", typeof(int));
                ListDataTable.Columns.Add(("OA_UsersID"), typeof(int));
                ListDataTable.Columns.Add("User can change operation period", typeof(bool));
                ListDataTable.Columns.Add("Level", typeof(int));
            } // if


            // Reads the view into WorkingDataTableForList[0], using whichever connection and
            // transaction the session holds.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh");


                // This filter matches nothing, which gives an empty table that still carries the
                // view's columns; that table replaces the caller's. The filter stays on the
                // descriptor until ListFillData rebuilds it.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

                // Any failure of this assignment is ignored; the method returns false either way.
                try
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch
                {
                }
                return false;
            } // if

            OperPeriodsListDataTable = WorkingDataTableForList[0];

            // Departments are requested ordered by [Level], so a parent department enters the list
            // before its children and the parent lookup below can find it.
            MyDepartments.ListFillData(ActiveDatabase, ref DepartmentsDT, 0, "", "[Level]");
            MyUsers.ListFillData(ActiveDatabase, ref UsersDT, 0, "", "");

            int NewID = 0;

            // Clears only the rows and keeps the columns built above.
            ListDataTable.Clear();


            // Each department row is followed directly by its users, and IDs are numbered in
            // insertion order. Example: a root department gets ID 1 and its two users 2 and 3; a
            // child department then gets ID 4 with ParentID 1.
            for (int i = 0; i < DepartmentsDT.Rows.Count; i++)
            {
                //********** Line Dep

                NewID = NewID + 1;

                DataRow NewRow;



                NewRow = ListDataTable.NewRow();

                NewRow["ID"] = NewID;
                NewRow["Department or user"] = DepartmentsDT.Rows[i]["Name"];

                NewRow["OA_DepartmentsID"] = DepartmentsDT.Rows[i]["OA_DepartmentsID"];
                // Department rows carry user ID 0 and user rows carry department ID 0, so a lookup
                // by either ID column only hits rows of the right kind.
                NewRow["OA_UsersID"] = 0;

                int ParentID = 0;

                // A department without a positive ParentID becomes a root with ParentID 0.
                if (MyDORVOTRO_Tools.GetIntValue(DepartmentsDT.Rows[i]["ParentID"].ToString()) > 0)
                {

                    // Finds the parent department's row index and converts it to that row's list
                    // ID. A parent that is not yet in the list also falls back to 0.
                    ParentID = MyDORVOTRO_Tools.FindInDataTable(ListDataTable, "OA_DepartmentsID", DepartmentsDT.Rows[i]["ParentID"].ToString(), 0, false);
                    if (ParentID == -1)
                    {
                        ParentID = 0;
                    } // if
                    else
                    {
                        ParentID = MyDORVOTRO_Tools.GetIntValue(ListDataTable.Rows[ParentID]["ID"].ToString());
                    }
                }

                NewRow["ParentID"] = ParentID;
                NewRow["OA_DepartmentParentID"] = DepartmentsDT.Rows[i]["ParentID"];
                ListDataTable.Rows.Add(NewRow);

                //********** Line Users
                int IntParentDep = NewID;


                // Users of this department, sorted by name. Each gets the next ID, and its
                // ParentID is the department's list ID still held in IntParentDep.
                DataRow[] UserForDepartmentDataTable = UsersDT.Select("OA_DepartmentsID='" + DepartmentsDT.Rows[i]["OA_DepartmentsID"]+"'", "UserName");

                for (int UserNum = 0; UserNum < UserForDepartmentDataTable.Length; UserNum++)
                {
                    NewID = NewID + 1;


                    NewRow = ListDataTable.NewRow();

                    NewRow["ID"] = NewID;
                    NewRow["Department or user"] = UserForDepartmentDataTable[UserNum]["UserName"];

                    NewRow["OA_DepartmentsID"] = 0;
                    NewRow["OA_UsersID"] = UserForDepartmentDataTable[UserNum]["OA_UsersID"];
                    NewRow["ParentID"] = IntParentDep;

                    
                    ListDataTable.Rows.Add(NewRow);

                } // for



                //********** End Line Users
            } // 
            




             // Marks the built rows as unchanged before the period data is overlaid.
             ListDataTable.AcceptChanges();
            // Period settings are applied only after the whole tree exists, because they are
            // located by department or user ID within it.
            FillOperPeriods(ref ListDataTable);

            SetAdministratorDepartmentPeriodType(ref ListDataTable);

            return true;
        } // function



        /// <summary>
        /// Gives the department with OA_DepartmentsID 1 the type "U" when it has no period of its
        /// own. Only Type changes; the Operation period label stays as it was.
        /// </summary>
        private void SetAdministratorDepartmentPeriodType(ref System.Data.DataTable ListDataTable)
        {
            int AdministratordIndex = MyDORVOTRO_Tools.FindInDataTable(ListDataTable, "OA_DepartmentsID", "1", 0, false);


            if (AdministratordIndex != -1)
            {

                if (MyDORVOTRO_Tools.GetStringValue(ListDataTable.Rows[AdministratordIndex]["Type"].ToString())=="")
                {
                    ListDataTable.Rows[AdministratordIndex]["Type"] = "U";
                    ListDataTable.AcceptChanges();

                }
            }
        } // function


        /// <summary>
        /// For each stored period, a department ID takes precedence, and the user ID is used only
        /// when the department ID is NULL. Periods whose department or user is not in the list are
        /// skipped.
        /// </summary>
        private void FillOperPeriods(ref System.Data.DataTable ListDataTable)
        {
            for (int i = 0; i < OperPeriodsListDataTable.Rows.Count; i++)
            {


                int DestIndex = -1;








                if (!System.DBNull.Value.Equals(OperPeriodsListDataTable.Rows[i]["OA_DepartmentsID"]))
                {
                    DestIndex = MyDORVOTRO_Tools.FindInDataTable(ListDataTable, "OA_DepartmentsID", OperPeriodsListDataTable.Rows[i]["OA_DepartmentsID"].ToString(), 0, false);
                    if (DestIndex != -1)
                    {
                        RealFillOperProperties(DestIndex, i, ref ListDataTable);
                    }
                } // if
                else if (!System.DBNull.Value.Equals(OperPeriodsListDataTable.Rows[i]["OA_UsersID"]))
                {
                    DestIndex = MyDORVOTRO_Tools.FindInDataTable(ListDataTable, "OA_UsersID", OperPeriodsListDataTable.Rows[i]["OA_UsersID"].ToString(), 0, false);
                    if (DestIndex != -1)
                    {
                        RealFillOperProperties(DestIndex, i, ref ListDataTable);
                    }
                } // if

            } // for


        } // function

        /// <summary>
        /// Copies one view row's period fields into a list row and sets the readable label from the
        /// type code. An unrecognised code leaves the label empty.
        /// </summary>
        private void RealFillOperProperties(int DestIndex, int SourceIndex, ref DataTable ListDataTable)
        {
            ListDataTable.Rows[DestIndex][IDFieldName] = OperPeriodsListDataTable.Rows[SourceIndex][IDFieldName];
            ListDataTable.Rows[DestIndex]["Type"] = OperPeriodsListDataTable.Rows[SourceIndex]["Type"];
            ListDataTable.Rows[DestIndex]["DateFrom"] = OperPeriodsListDataTable.Rows[SourceIndex]["DateFrom"];
            ListDataTable.Rows[DestIndex]["DateTo"] = OperPeriodsListDataTable.Rows[SourceIndex]["DateTo"];
            ListDataTable.Rows[DestIndex]["ProgPeriodSQLStart"] = OperPeriodsListDataTable.Rows[SourceIndex]["ProgPeriodSQLStart"];
            ListDataTable.Rows[DestIndex]["ProgPeriodSQLEnd"] = OperPeriodsListDataTable.Rows[SourceIndex]["ProgPeriodSQLEnd"];
            ListDataTable.Rows[DestIndex]["User can change operation period"] = OperPeriodsListDataTable.Rows[SourceIndex]["CanChangeOperationPeriod"];

            switch (OperPeriodsListDataTable.Rows[SourceIndex]["Type"].ToString())
            {
                case "F":
                    {
                        ListDataTable.Rows[DestIndex]["Operation period"] = "Fixed";
                        break;
                    }
                case "U":
                    {
                        ListDataTable.Rows[DestIndex]["Operation period"] = "Unlimited";
                        break;
                    }
                // An empty code is shown as a period taken from the department.
                case "":
                    {
                        ListDataTable.Rows[DestIndex]["Operation period"] = "From department";
                        break;
                    }
                case "D":
                    {
                        ListDataTable.Rows[DestIndex]["Operation period"] = "Current day";
                        break;
                    }
                case "W":
                    {
                        ListDataTable.Rows[DestIndex]["Operation period"] = "Current week";
                        break;
                    }
                case "M":
                    {
                        ListDataTable.Rows[DestIndex]["Operation period"] = "Current month";
                        break;
                    }
                case "Q":
                    {
                        ListDataTable.Rows[DestIndex]["Operation period"] = "Current quarter";
                        break;
                    }
                case "Y":
                    {
                        ListDataTable.Rows[DestIndex]["Operation period"] = "Current yrear";
                        break;
                    }
                case "P":
                    {
                        ListDataTable.Rows[DestIndex]["Operation period"] = "Programable period";
                        break;
                    }

            } // swith

        } // function

        /// <summary>
        /// Loads the record with key pID for editing, so a later Update saves it as an update.
        /// </summary>
        public bool Get(Int32 pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            
            
            //-----------
            
           return  GetProperties(ActionTypeENUM.ActionType_Update);

        } // function


     
        /// <summary>
        /// Loads the record identified by _ID, plus its related department and user rows, into
        /// DataTable_ and the public fields. Returns false when the view is not readable or the
        /// read fails.
        /// </summary>
        private bool GetProperties(ActionTypeENUM pUpdateAction)
        {
            UpdateAction = pUpdateAction;
            // Runs after UpdateAction is set because ClearPublicVariables keeps _ID unless the
            // action is add-new.
            ClearPublicVariables();

            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                return false;
            } // if

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[3];  //may be changed later
            WorkingDataTable = new DataTable[3];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // Filters use the ID property, that is the _ID set by the caller. The other two slots
            // fetch, through a subquery, the department and user this period references.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + ID;
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            MySaveDataToDatabase[1].TableName = "OA_Departments";
            MySaveDataToDatabase[1].ID_FieldName = "OA_DepartmentsID";
            MySaveDataToDatabase[1].WHERE_String = "OA_DepartmentsID in (SELECT OA_DepartmentsID FROM " + TableName + " WHERE " + IDFieldName + "=" + ID + ")";
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;

            MySaveDataToDatabase[2].TableName = "OA_Users";
            MySaveDataToDatabase[2].ID_FieldName = "OA_UsersID";
            MySaveDataToDatabase[2].WHERE_String = "OA_UsersID in (SELECT OA_UsersID FROM " + TableName + " WHERE " + IDFieldName + "=" + ID + ")";
            MySaveDataToDatabase[2].TableIsNotForUpdate = true;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetProperties");
                return false;
            } // if


            DataTable_ = WorkingDataTable[0];

            // Defaults used when the stored dates are NULL: today at midnight and the next
            // midnight. For example, a call on day D gives D 00:00 to D+1 00:00.
            DateFrom = DateTime.Now.Date;
            DateTo = DateFrom.Value.AddDays(1);

            // The first returned row is taken as the record.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());

            OA_DepartmentsID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_DepartmentsID"].ToString());
            OA_UsersID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0]["OA_UsersID"].ToString());


            if (!System.DBNull.Value.Equals(DataTable_.Rows[0]["DateFrom"]))
            {
                DateFrom = MyDORVOTRO_Tools.GetDateTimeValue(DateTime.Parse(DataTable_.Rows[0]["DateFrom"].ToString()), true);
            } // if

            if (!System.DBNull.Value.Equals(DataTable_.Rows[0]["DateTo"]))
            {
                DateTo = MyDORVOTRO_Tools.GetDateTimeValue(DateTime.Parse(DataTable_.Rows[0]["DateTo"].ToString()), true);
            } // if
            
            Type = MyDORVOTRO_Tools.GetStringValue(DataTable_.Rows[0]["Type"].ToString().Trim());
            ProgPeriodSQLStart = MyDORVOTRO_Tools.GetStringValue(DataTable_.Rows[0]["ProgPeriodSQLStart"].ToString().Trim());
            ProgPeriodSQLEnd = MyDORVOTRO_Tools.GetStringValue(DataTable_.Rows[0]["ProgPeriodSQLEnd"].ToString().Trim());

            Comment = MyDORVOTRO_Tools.GetStringValue(DataTable_.Rows[0]["Comment"].ToString().Trim());

            CanChangeOperationPeriod = MyDORVOTRO_Tools.GetBooleanValue(DataTable_.Rows[0]["CanChangeOperationPeriod"].ToString());
            // Snapshot that CheckProperties uses to detect a change of this flag.
            PrevCanChangeOperationPeriod = CanChangeOperationPeriod;

            DepartmentName = "";
            UserName = "";
            UserDepartmentsID = 0;

            // The related names stay empty when the period has no department or no user.
            if (WorkingDataTable[1].Rows.Count > 0)
            {
                DepartmentName = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[1].Rows[0]["Name"].ToString());
            } // if

            if (WorkingDataTable[2].Rows.Count > 0)
            {
                UserName = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[2].Rows[0]["UserName"].ToString());
                UserDepartmentsID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[2].Rows[0]["OA_DepartmentsID"].ToString());
            } // if



            return true;
        } // function
        
        
        
        /// <summary>
        /// Starts a new record for the owner already set in OA_DepartmentsID or OA_UsersID; those
        /// fields are not cleared. If that owner already has a period, it is loaded for update
        /// instead.
        /// </summary>
        public bool AddNew(OA_BusinessObject.DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            return (PrepareNewProperties(true));
        }

        /// <summary>
        /// Resets the editable fields to defaults, but leaves the owner IDs alone and resets _ID
        /// only in add-new mode. Unlike GetProperties, DateFrom here keeps the current time of day.
        /// </summary>
        private void ClearPublicVariables()
        {
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
            {
                _ID = 0;
            } // if


            DateFrom = DateTime.Now;
            DateTo = DateFrom.Value.AddDays(1);


            Type = "";
            ProgPeriodSQLStart = "";
            ProgPeriodSQLEnd = "";
            Comment = "";
            CanChangeOperationPeriod = false;
            DepartmentName = "";
            UserName = "";
            UserDepartmentsID = 0;

        } // function


        private bool PrepareNewProperties(bool GetAccountInfoByID)
        {
            UpdateAction = ActionTypeENUM.ActionType_Addnew;            
            ClearPublicVariables();

            // May switch UpdateAction to update and set _ID when the owner already has a period.
            GetExistsingOperPeriod();
            if (ID != 0)
            {
                // Reloads through GetProperties, which overwrites the fields from the stored row;
                // the method then returns true.
                GetProperties(ActionTypeENUM.ActionType_Update);
                return true;
            } // if



           

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[3];  //may be changed later
            WorkingDataTable = new DataTable[3];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // Reads with key 0 instead of a stored ID. The department and user slots are filtered
            // directly by the owner IDs, since there is no period row to join through.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            MySaveDataToDatabase[1].TableName = "OA_Departments";
            MySaveDataToDatabase[1].ID_FieldName = "OA_DepartmentsID";
            MySaveDataToDatabase[1].WHERE_String = "OA_DepartmentsID =" + OA_DepartmentsID;
            MySaveDataToDatabase[1].TableIsNotForUpdate = true;

            MySaveDataToDatabase[2].TableName = "OA_Users";
            MySaveDataToDatabase[2].ID_FieldName = "OA_UsersID";
            MySaveDataToDatabase[2].WHERE_String = "OA_UsersID =" + OA_UsersID;
            MySaveDataToDatabase[2].TableIsNotForUpdate = true;



            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "PrepareNewProperties");
                return false;
            } // if

            DataTable_ = WorkingDataTable[0];



            if (WorkingDataTable[1].Rows.Count > 0)
            {
                DepartmentName = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[1].Rows[0]["Name"].ToString());
            } // if

            if (WorkingDataTable[2].Rows.Count > 0)
            {
                UserName = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[2].Rows[0]["UserName"].ToString());
                UserDepartmentsID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[2].Rows[0]["OA_DepartmentsID"].ToString());
            } // if




            return true;
        } // function





        /// <summary>
        /// Checks and saves the current field values. It needs a prior Get or AddNew on this
        /// instance, which set DataTable_ and the descriptors.
        /// </summary>
        public bool Update()
        {
            // Checks again for an existing period of the owner, so adding a duplicate turns into
            // an update of that row.
            GetExistsingOperPeriod();

            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName))
            {
                return false;
            }


            if (!CheckProperties(UpdateAction))
            {
                return false;
            }

            // With no row to write there is nothing to save, and the method still reports success.
            if (DataTable_.Rows.Count == 0)
            {
                return true;
            }

            // An owner ID of 0 is stored as NULL.
            if (OA_DepartmentsID == 0)
            {
                DataTable_.Rows[0]["OA_DepartmentsID"] = System.DBNull.Value;
            } else
            {
                DataTable_.Rows[0]["OA_DepartmentsID"] = OA_DepartmentsID;
            }


            if (OA_UsersID == 0)
            {
                DataTable_.Rows[0]["OA_UsersID"] = System.DBNull.Value;
            } else
            {
                DataTable_.Rows[0]["OA_UsersID"] = OA_UsersID;
            }

            
            // Dates are cleared first and restored only for a fixed ("F") period, so other types
            // never keep old bounds.
            DataTable_.Rows[0]["DateFrom"] = System.DBNull.Value;
            DataTable_.Rows[0]["DateTo"] = System.DBNull.Value;


            if (Type == "F")
            {
                if (DateFrom.HasValue)
                {
                    DataTable_.Rows[0]["DateFrom"] = DateFrom;
                  
                }

                if (DateTo.HasValue)
                {
                    DataTable_.Rows[0]["DateTo"] = DateTo;

                }


            }

            DataTable_.Rows[0]["Type"] = Type;
            DataTable_.Rows[0]["ProgPeriodSQLStart"] = ProgPeriodSQLStart;
            DataTable_.Rows[0]["ProgPeriodSQLEnd"] = ProgPeriodSQLEnd;
            DataTable_.Rows[0]["Comment"] = Comment;
            DataTable_.Rows[0]["CanChangeOperationPeriod"] = CanChangeOperationPeriod;


            // A period that follows the department and grants no permission is marked for deletion
            // instead of being saved.
            if (Type == "" && !CanChangeOperationPeriod)
            {
                DataTable_.Rows[0].Delete();
            } // if
            
              
         
            // Begin, save, then commit or roll back, all on the session's connections.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
           
            // The action is passed as an integer through GetHashCode, which for an int-based enum
            // yields its numeric value.
            ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);
            if (!MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "Comment", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name))
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                // The error text is prefixed by RecordVisualizer, for example
                // "OA_OperPeriodsID=12\n".
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "Update", "DORVOTRO_Administrate");
                return false;
            } // if

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            // After the commit, _ID becomes 0 when the table has no rows and is re-read from the
            // saved row when it still exists. A row in the deleted state leaves _ID unchanged.
            if (DataTable_.Rows.Count == 0)
            {
                _ID = 0;
            }
            else if (DataTable_.Rows[0].RowState != DataRowState.Deleted)
            {
                _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
            }



            return true;

        } // function






        /// <summary>
        /// Identifies the record in error messages as the key name, "=", the key value and a
        /// newline.
        /// </summary>
        private string RecordVisualizer()
        {
            return IDFieldName + "=" + _ID.ToString() + "\n";
        }


        /// <summary>
        /// Deletes the period with key pID. It loads the record first, checks delete permission,
        /// then runs a DELETE inside a transaction without calling CheckProperties. A failed DELETE
        /// is rolled back and returns false; no error is added here.
        /// </summary>
        public bool Delete(Int32 pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;

            if (!GetProperties(ActionTypeENUM.ActionType_Delete))
            {
                return false;
            }
            UpdateAction = ActionTypeENUM.ActionType_Delete;

            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName))
            {
                return false;
            }


            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            string TmpSQL;
            // The key comes from the ID property, which holds the pID just stored.
            TmpSQL = "DELETE " + TableName + " WHERE " + IDFieldName + "=" + ID;

            if (!MyDORVOTRO_Tools.RunSQLCommand(TmpSQL, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, 0, "", "", 0))
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                return false;
            } // if

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);


            return true;
        } // function



        /// <summary>
        /// Looks up the owner's stored period by user when OA_UsersID is set, otherwise by
        /// department, and runs no query when both are 0. A found key switches the object to update
        /// mode with that key; no match leaves UpdateAction and _ID as they were.
        /// </summary>
        private void GetExistsingOperPeriod()
        {
            string TmpValue = "";
            string SQLStr = "SELECT [OA_OperPeriodsID] FROM OA_OperPeriods WHERE ";

            if (OA_UsersID!=0)
            {
                SQLStr = SQLStr + " OA_UsersID=" + OA_UsersID;

                // Runs the query on the compact-edition or the server connection, depending on the
                // session.
                if (ActiveDatabase.isDBCompactEdition)
                {
                    TmpValue = MyDORVOTRO_Tools.GetValue(SQLStr, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
                } // if

                if (!ActiveDatabase.isDBCompactEdition)
                {
                    TmpValue = MyDORVOTRO_Tools.GetValue(SQLStr, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans);
                } // if

            } else
            {
                if (OA_DepartmentsID != 0)
                {
                    SQLStr = SQLStr + " OA_DepartmentsID=" + OA_DepartmentsID;

                    if (ActiveDatabase.isDBCompactEdition)
                    {
                        TmpValue = MyDORVOTRO_Tools.GetValue(SQLStr, ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
                    } // if

                    if (!ActiveDatabase.isDBCompactEdition)
                    {
                        TmpValue = MyDORVOTRO_Tools.GetValue(SQLStr, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oTrans);
                    } // if
                } // if

            }

            if (TmpValue != "")
            {
                UpdateAction = ActionTypeENUM.ActionType_Update;
                _ID = MyDORVOTRO_Tools.GetIntValue(TmpValue);
            }

        } // function


        /// <summary>
        /// Returns false and logs an error at the first rule that is broken.
        /// </summary>
        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            // A non-administrator needs the session-level permission to change periods at all.
            if (!ActiveDatabase.UserIsAdministrator && !ActiveDatabase.CanChangeOperationPeriod)
            {
                ActiveDatabase.ErrorAdd(51072, "", "<T>You have no permission to change operation period.</T>", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties");
                return false;
            } // if

            // The per-user permission flag may only be set on a record owned by a user.
            if (OA_UsersID==0 && CanChangeOperationPeriod)
            {
                ActiveDatabase.ErrorAdd(51073,"","<T>Set this permission only for user.</T>", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties");
                return false;

            } // if
            

            if (!ActiveDatabase.UserIsAdministrator)
            {
                // For a non-administrator, a record of their own department, or of a user in it,
                // is refused unless it is their own user record. Example: a session user in
                // department 5 may edit their own record (user = self, department 0), but not a
                // colleague's or department 5's own record. Records of other departments pass this
                // rule.
                if (UserDepartmentsID == ActiveDatabase.OA_DepartmentsID || (OA_DepartmentsID > 0 && OA_DepartmentsID == ActiveDatabase.OA_DepartmentsID))
                {
                    if (OA_UsersID != ActiveDatabase.OA_UsersID || OA_DepartmentsID > 0)
                    {
                        ActiveDatabase.ErrorAdd(51074, "", "<T>Ask adminitrator or parent department user to make changes.</T>", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties");
                        return false;
                    } // if

                } // if



                // Only administrators may change the CanChangeOperationPeriod flag from its loaded
                // value.
                if (PrevCanChangeOperationPeriod != CanChangeOperationPeriod)
                {
                    ActiveDatabase.ErrorAdd(51075, "", "<T>Ask adminitrator to change field value.</T>", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties");
                    return false;
                } // if
            } // if





            // A fixed period must start after the date from Tools.GetStartDate and before it ends.
            // These comparisons are lifted on nullable dates, so a null DateFrom or DateTo makes
            // them false and the checks pass.
            if (Type == "F")
            {
                Tools MyTools = new Tools();
                var realstartdate = MyTools.GetStartDate(ActiveDatabase);

                if (DateFrom <= realstartdate)
                {
                    ActiveDatabase.ErrorAdd(51196, "", "<T>Period start date</T> [" + DateFrom + "] " + "\n" + "<T>Start date</T> [" + realstartdate + "]", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties");
                    return false;
                } // if



                // Equal bounds are rejected as well: the start must be strictly before the end.
                if (DateFrom >= DateTo)
                {
                    ActiveDatabase.ErrorAdd(51076, "", "<T>Period start date</T> [" + DateFrom + "] " + "\n" + "<T>End date</T> [" + DateTo + "]" , "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties");
                    return false;
                } // if
            } // if




            return true;





        } // function


        /// <summary>
        /// Read-only key of the current record; 0 when no stored record is loaded.
        /// </summary>
        public Int32 ID
        {
            get { return _ID; }
        }
	} // class

}

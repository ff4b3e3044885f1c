/*
 * Reads, creates, edits and deletes sale price type records for a COM-visible caller, with every
 * database step handed to DORVOTRO_Tools and every failure recorded through
 * ActiveDatabase.ErrorAdd. Lists come from the view through ListFillData, which sets up the query,
 * and ListRefresh, which runs it. A single record goes through Get or AddNew, which fill
 * DataTable_ and the public fields, then Update, which writes those fields back and saves inside a
 * transaction. Each public method that takes a DataBase stores it in ActiveDatabase, so Update and
 * ListRefresh need one of those calls before them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalmeBex;
using System.Reflection;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.IO;

namespace OA_BusinessObject
{
    [ComVisible(true)]

    public class SalePriceTypes
    {
        /// <summary>
        /// The DataBase object given to the last call that took one; Update and ListRefresh use it
        /// without receiving it again.
        /// </summary>
        private DataBase ActiveDatabase;

        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();

        /// <summary>
        /// Starts as Addnew; GetProperties, PrepareNewProperties and Delete overwrite it, and
        /// Update passes it to the permission check, the validation and the save.
        /// </summary>
        public ActionTypeENUM UpdateAction = ActionTypeENUM.ActionType_Addnew;

        /// <summary>
        /// Editable rows of the table; SetProperties writes into Rows[0], so it must hold a row
        /// before Update runs.
        /// </summary>
        private DataTable DataTable_ = new DataTable();
        private DataTable DataTableForCheckProps = new DataTable();

        /// <summary>
        /// The view supplies list rows and the display values read by GetProperties, while
        /// TableName is the target that gets written.
        /// </summary>
        public string ViewName = "ViewOA_SalePriceTypes";
        public string TableName = "OA_SalePriceTypes";
        public string IDFieldName = "OA_SalePriceTypesID";

        /// <summary>
        /// Kept private so callers only change it through Get, GetByID or Delete; Update replaces
        /// it with the key found in the saved row.
        /// </summary>
        private int _ID = 0;
        public string Description = "";
        public bool IsClosed = false;

        //List datatable variables
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        /// <summary>
        /// Created with one entry in ListFillData and reused by every later ListRefresh; the two
        /// adapters below are passed by ref so the same ones are kept between refreshes.
        /// </summary>
        private DataTable[] WorkingDataTableForList;
        private SqlDataAdapter DBSqlDataAdapter;
        private SqlCeDataAdapter DBCeSqlCeDataAdapter;

        //DB variables
        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        /// <summary>
        /// Holds two tables (table, then view) after GetProperties and one after
        /// PrepareNewProperties; the same arrays are handed to SaveOneToManyDataToDatabase.
        /// </summary>
        private DataTable[] WorkingDataTable;
        /// <summary>
        /// Filled by DB_BeginTransaction and passed unchanged to the matching commit or rollback
        /// call.
        /// </summary>
        private bool IsExternalDBTransaction;

        /// <summary>
        /// The success flag from ListFillData is dropped; on failure the caller gets the fallback
        /// table or, if the fallback also failed, this empty table.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            DataTable ReturnDatatable = new DataTable();
            ListFillData(pActiveDataBase, ref ReturnDatatable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);

            return ReturnDatatable;
        }

        /// <summary>
        /// Only the view name, key column and row count are stored here; filter and sort are
        /// applied in ListRefresh so later refreshes can change them.
        /// </summary>
        public Boolean ListFillData(DataBase pActiveDatabase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            ActiveDatabase = pActiveDatabase;

            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];

            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;

            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
        }

        /// <summary>
        /// Needs ListFillData first, because the struct array and ActiveDatabase it relies on are
        /// set there.
        /// </summary>
        public Boolean ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String)
        {
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;

            // If the table is not readable the condition becomes "1=2", which matches no row, so
            // the query still runs but returns nothing.
            if (ActiveDatabase.IsTableReadable(this.TableName, this.ViewName))
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(this.ViewName, Filter_String);
            else
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";

            // The action argument -1 is the value used for list reads; single-record reads pass an
            // ActionTypeENUM value instead.
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection,
                                            ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter,
                                            ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
                try
                {
                    // After logging, the read is retried with a condition that matches nothing and
                    // no sort, so the caller can still be handed WorkingDataTableForList[0]; any
                    // exception from this retry is swallowed and the method still returns false.
                    MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                    MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                    MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection,
                                                ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter,
                                                ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch { }
                return false;
            }
            ListDataTable = WorkingDataTableForList[0];
            return true;
        }

        /// <summary>
        /// Works only from its parameters; the ActiveDatabase parameter hides the field, so no
        /// earlier call is needed.
        /// </summary>
        public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, this.IDFieldName, ID_Values,
                                        ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection,
                                        ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }

        /// <summary>
        /// Loads in Update mode, so a following Update saves changes to this existing row; GetByID
        /// does exactly the same.
        /// </summary>
        public Boolean Get(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update);
        }

        public Boolean GetByID(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;
            return GetProperties(ActionTypeENUM.ActionType_Update);
        }

        /// <summary>
        /// Public fields are cleared first, so a failed load leaves Description empty and IsClosed
        /// false rather than values from an earlier record.
        /// </summary>
        private Boolean GetProperties(ActionTypeENUM pUpdateAction)
        {
            UpdateAction = pUpdateAction;
            ClearPublicVariables();

            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
                return false;

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
            WorkingDataTable = new DataTable[2];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // _ID is an int, so the condition is digits only, for example _ID = 42 gives "WHERE
            // OA_SalePriceTypesID = 42".
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            MySaveDataToDatabase[1].TableName = ViewName;
            MySaveDataToDatabase[1].ID_FieldName = IDFieldName;
            MySaveDataToDatabase[1].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
            MySaveDataToDatabase[1].TableIsNotForUpdate = true; //Assume view is readonly 

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)ActionTypeENUM.ActionType_Update, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection,
                                            ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetProperties", "DORVOTRO_Accounting");
                return false;
            }

            DataTable_ = WorkingDataTable[0];

            // For Update and Delete a missing table row means the ID does not exist or cannot be
            // read, so the load fails.
            if (UpdateAction != ActionTypeENUM.ActionType_Addnew)
                if (DataTable_.Rows.Count == 0)
                    return false;

            // The public values are taken from the view row, so a record with no matching view row
            // also fails to load.
            if (WorkingDataTable[1].Rows.Count == 0)
                return false;

            _ID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[1].Rows[0][IDFieldName].ToString().Trim());
            // The view column is "Is closed" with a space, while SetProperties writes the table
            // column "IsClosed".
            IsClosed = MyDORVOTRO_Tools.GetBooleanValue(WorkingDataTable[1].Rows[0]["Is closed"].ToString());
            Description = MyDORVOTRO_Tools.GetStringValue(WorkingDataTable[1].Rows[0]["Description"].ToString());

            return true;
        }

        /// <summary>
        /// After this, set Description and IsClosed, then call Update to insert the record.
        /// </summary>
        public Boolean AddNew(DataBase pActiveDataBase)
        {
            ActiveDatabase = pActiveDataBase;
            return PrepareNewProperties(true);
        }

        private void ClearPublicVariables()
        {
            // The ID is kept in Update and Delete modes because GetProperties is about to query by
            // it; clearing it would make the query look for ID 0.
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew) _ID = 0;
            Description = "";
            IsClosed = false;
        }

        private Boolean PrepareNewProperties(Boolean GetAccountInfoByID)
        {
            UpdateAction = ActionTypeENUM.ActionType_Addnew;
            ClearPublicVariables();

            MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTable = new DataTable[1];

            MySaveDataToDatabase[0].TableName = TableName;
            MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
            // The read asks for key 0 in Addnew mode; Update later writes into Rows[0] of the
            // result, so it relies on this read leaving a row there.
            MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            MySaveDataToDatabase[0].ViewForPermission = ViewName;

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase((int)ActionTypeENUM.ActionType_Addnew, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection,
                                            ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "PrepareNewProperties", "DORVOTRO_Accounting");
                return false;
            }

            DataTable_ = WorkingDataTable[0];

            return true;
        }

        private void SetProperties()
        {
            //A number followed by % as last char gets a trailing dot so it stays text
            if (Description.Trim().LastIndexOf("%") == Description.Trim().Length - 1)
            {
                try
                {
                    //Check if the text before the % sign is a number
                    double.Parse(Description.Trim().Substring(0, Description.Trim().Length - 1)); //Remove % character from the end
                    Description = Description.Trim() + "."; //make string
                }
                catch
                {
                    //Ok, just % sign in end of text
                };
            }

            // Outside the % case the untrimmed Description is written as entered.
            DataTable_.Rows[0]["Description"] = Description;
            DataTable_.Rows[0]["IsClosed"] = IsClosed;
        }

        public Boolean Update()
        {
            // The fields are copied into the row first, so IsActionEnable and the save both see
            // the edited values.
            SetProperties();

            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
                return false;

            // Validation runs before the transaction begins, so a rejected record needs no
            // rollback.
            if (!CheckProperties(UpdateAction))
                return false;

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection,
                    ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            ActiveDatabase.SetViewPermissionForStruct((int)UpdateAction, MySaveDataToDatabase);

            bool isSaveSucceeded;
            isSaveSucceeded = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)UpdateAction,
                                                        ref _ID, -1, "Description", this.MySaveDataToDatabase, this.WorkingDataTable,
                                                        ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog,
                                                        ActiveDatabase.OA_UsersID, this.GetType().Name);

            if (!isSaveSucceeded)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans,
                                        ref ActiveDatabase.oTrans);
                // The record key is put in front of the error text so the log shows which row
                // failed.
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "Update", "DORVOTRO_Administrate");
                return false;
            }

            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans,
                                        ref ActiveDatabase.oTrans);
            // The key is read back from the saved row; for a new record this replaces the 0 it was
            // prepared with.
            _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());

            return true;
        }

        private string RecordVisualizer()
        {
            // For _ID = 42 this returns "OA_SalePriceTypesID=42\n".
            return IDFieldName + "=" + _ID.ToString() + "\n";
        }

        public Boolean Delete(int pID, DataBase pActiveDataBase)
        {
            _ID = pID;
            ActiveDatabase = pActiveDataBase;

            // The license check comes first, before any read, when LicenseManagerialAccounting is
            // 0.
            if (this.ActiveDatabase.LicenseManagerialAccounting == 0)
            {
                ActiveDatabase.ErrorAdd(51214, "", "You can not use this object.", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
                return false;
            }

            if (!GetProperties(ActionTypeENUM.ActionType_Delete)) //We need read record for check "IsActionEnable" and for save history
                return false;

            UpdateAction = ActionTypeENUM.ActionType_Delete;
            if (!ActiveDatabase.IsActionEnable(UpdateAction, ViewName, TableName, DataTable_))
                return false;

            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection,
                    ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            bool isSaveSucceeded;
            // Delete does not call CheckProperties; the Delete action value tells
            // SaveOneToManyDataToDatabase what to do with the loaded rows.
            isSaveSucceeded = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)UpdateAction, ref _ID, -1, "Description", this.MySaveDataToDatabase, this.WorkingDataTable,
                                                    ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog,
                                                    ActiveDatabase.OA_UsersID, this.GetType().Name);

            if (!isSaveSucceeded)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans,
                                        ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "RealDelete", "DORVOTRO_Administrate");
                return false;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans,
                                        ref ActiveDatabase.oTrans);

            return true;
        }

        /// <summary>
        /// The parameter hides the UpdateAction field; Update passes the field's value, so both are
        /// the same there.
        /// </summary>
        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            if (this.ActiveDatabase.LicenseManagerialAccounting == 0)
            {
                ActiveDatabase.ErrorAdd(51214, "", "You can not use this object.", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
                return false;
            }

            // Runs after SetProperties, so this sees the value as it will be saved; a Description
            // made only of spaces is not empty and passes.
            if (Description == "")
            {
                ActiveDatabase.ErrorAdd(51221, "", "", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                return false;
            }

            // Only new records are checked for duplicates; renaming an existing record to a name
            // already in use is not caught here.
            if (UpdateAction == ActionTypeENUM.ActionType_Addnew && Description != "")
            {
                //Check if record is alredy exists
                string ExistsValue = MyDORVOTRO_Tools.GetValue("OA_SalePriceTypesID", "OA_SalePriceTypes", "Description=N'" + Description.Replace("'", "''") + "'",
                                                        ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                if (ExistsValue != "")
                {
                    ActiveDatabase.ErrorAdd(51224, "", "<T>Sale price type</T> = [" + Description + "]", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Read-only; it returns the ID from the last load, delete request or successful save.
        /// </summary>
        public int ID
        {
            get
            {
                return _ID;
            }
        }
    }
}

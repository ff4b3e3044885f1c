/*
 * Loads, edits and deletes the records of one database table through the shared DORVOTRO_Tools
 * helpers and a caller-supplied DataBase. The caller sets TableName, ViewName and IDFieldName,
 * then calls Get or AddNew before Update, or calls Delete directly. Get and AddNew fill a
 * one-element request array and a one-element table array that Update later hands back to the save
 * helper. ListFillData and ListRefresh read the view into a separate pair of arrays, so list reads
 * do not disturb the record being edited. Every failure is recorded through
 * ActiveDatabase.ErrorAdd and reported to the caller as false.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using GalmeBex;

namespace OA_BusinessObject
{
    /// <summary>
    /// ComVisible exposes the public members to COM clients; the public name fields are the only
    /// configuration, and they must be set before any read or save.
    /// </summary>
    [ComVisible(true)]
    public class TableBrows
    {
      private DataBase ActiveDatabase;
      private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
      private DataTable DataTable_ = new DataTable();
      private DataTable DataTableForCheckProps = new DataTable();
      public string ViewName = "";
      public string TableName = "";
      public string IDFieldName = "";

      public ActionTypeENUM UpdateAction;
      private int _ID;
      /// <summary>
      /// List-side request and result arrays, filled by ListFillData and reused by every later
      /// ListRefresh.
      /// </summary>
      private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
      private System.Data.DataTable[] WorkingDataTableForList;
      private System.Data.SqlClient.SqlDataAdapter DBSqlDataAdapter;
      private System.Data.SqlServerCe.SqlCeDataAdapter DBCeSqlCeDataAdapter;
      /// <summary>
      /// Single-record request and result arrays, filled by GetProperties or PrepareNewProperties
      /// and consumed by Update or Delete.
      /// </summary>
      private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
      private DataTable[] WorkingDataTable;
      /// <summary>
      /// Set by DB_BeginTransaction and passed unchanged to the matching commit or rollback, so
      /// both act on the same transaction state.
      /// </summary>
      private bool IsExternalDBTransaction = false;

      /// <summary>
      /// Must run before ListRefresh, which reads from the array built here. The list reads
      /// ViewName rather than TableName, and a SELECT_TOP_RecordsCount of 0 is passed through
      /// unchanged to the read helper.
      /// </summary>
      public bool ListFillData(DataBase pActiveDataBase, ref System.Data.DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
      {
        ActiveDatabase = pActiveDataBase;
        MySaveDataToDatabaseForList = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[1];
        WorkingDataTableForList = new System.Data.DataTable[1];
        MySaveDataToDatabaseForList[0].TableName = this.ViewName;
        MySaveDataToDatabaseForList[0].ID_FieldName = this.IDFieldName;
        MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
        MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;
        return this.ListRefresh(ref ListDataTable, Filter_String, SORT_String);
      }

      public bool ListRefresh(ref System.Data.DataTable ListDataTable, string Filter_String, string SORT_String)
      {
        // Overwrites the filter and sort each call, so a refresh with empty strings drops any
        // earlier filter.
        MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
        MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;

        if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
        {
          ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, MethodBase.GetCurrentMethod().Name, "DORVOTRO_Accounting");
          return false;
        }

        // The ref parameter is replaced with the helper's result table rather than refilled in
        // place.
        ListDataTable = WorkingDataTableForList[0];
        return true;
      }

      /// <summary>
      /// Refreshes a single row of an already loaded list. The ViewName argument is passed through,
      /// but the key column comes from this instance's IDFieldName.
      /// </summary>
      public void ListSynchronizeOneRecord(OA_BusinessObject.DataBase ActiveDatabase, System.Data.DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
      {
        MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, this.IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
      }

      public bool Get(int pID, DataBase pActiveDataBase)
      {
        _ID = pID;
        ActiveDatabase = pActiveDataBase;
        return GetProperties(ActionTypeENUM.ActionType_Update);
      }

      /// <summary>
      /// Sets UpdateAction before ClearPublicVariables, so an update or delete keeps the requested
      /// _ID.
      /// </summary>
      private bool GetProperties(ActionTypeENUM pUpdateAction)
      {
        UpdateAction = pUpdateAction;
        ClearPublicVariables();

        if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
        {
          return false;
        }

        MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
        WorkingDataTable = new DataTable[1];
        MySaveDataToDatabase[0].TableName = TableName;
        MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
        // Builds the filter from the stored ID; for example, IDFieldName "ID" and _ID 42 give
        // "WHERE ID = 42".
        MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = " + _ID;
        MySaveDataToDatabase[0].ViewForPermission = ViewName;

        if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
        {
          ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, MethodBase.GetCurrentMethod().Name, "DORVOTRO_Accounting");
          return false;
        }

        DataTable_ = WorkingDataTable[0];

        // Reads the first row, so it relies on the read returning the record; a table with no rows
        // would raise an exception here. The ID is re-taken from the stored value after trimming
        // its text form.
        _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString().Trim());

        return true;
      }

      public bool AddNew(DataBase pActiveDataBase)
      {
        ActiveDatabase = pActiveDataBase;
        return PrepareNewProperties(true);
      }

      /// <summary>
      /// Resets the ID only for a new record, so the next save starts from 0.
      /// </summary>
      private void ClearPublicVariables()
      {
        if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
        {
          _ID = 0;
        }


      }
      /// <summary>
      /// Loads the table's structure using the filter "IDFieldName = 0" and leaves _ID at 0 for the
      /// save. The GetAccountInfoByID flag is not read.
      /// </summary>
      private bool PrepareNewProperties(bool GetAccountInfoByID)
      {
        UpdateAction = ActionTypeENUM.ActionType_Addnew;

        ClearPublicVariables();

        MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
        WorkingDataTable = new DataTable[1];
        MySaveDataToDatabase[0].TableName = TableName;
        MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
        MySaveDataToDatabase[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
        MySaveDataToDatabase[0].ViewForPermission = ViewName;

        if (!MyDORVOTRO_Tools.ReadDataFromDatabase(0, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
        {
          ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, MethodBase.GetCurrentMethod().Name, "DORVOTRO_Accounting");
          return false;
        }

        DataTable_ = WorkingDataTable[0];

        return true;
      }

      /// <summary>
      /// Loads the record first so the save helper has its row, then checks the delete permission,
      /// then deletes inside a transaction.
      /// </summary>
      public bool Delete(int pID, DataBase pActiveDataBase)
      {
        _ID = pID;
        ActiveDatabase = pActiveDataBase;

        if (!GetProperties(ActionTypeENUM.ActionType_Delete))
        {
          return false;
        }

        UpdateAction = ActionTypeENUM.ActionType_Delete;

        if (!ActiveDatabase.IsActionEnable(UpdateAction, this.ViewName, this.TableName))
        {
          return false;
        }

        MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

        // On failure the transaction is rolled back before the error is logged, and the method
        // name is recorded as "RealDelete".
        if (MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name) == false)
        {
          MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

          ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "RealDelete", "DORVOTRO_Administrate");
          return false;
        }

        MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

        return true;
      }

      /// <summary>
      /// Needs a prior Get or AddNew, which set ActiveDatabase, UpdateAction and the arrays this
      /// method saves. Permission and property checks both run before any transaction is opened, so
      /// a refusal leaves the database untouched.
      /// </summary>
      public bool Update()
      {
        if (!ActiveDatabase.IsActionEnable(UpdateAction, this.ViewName, this.TableName))
        {
          return false;
        }

        if (CheckProperties(UpdateAction) == false)
        {
          return false;
        }

        MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        // Applies view permissions for this action to the request before the save reads it.
        ActiveDatabase.SetViewPermissionForStruct(UpdateAction.GetHashCode(), MySaveDataToDatabase);

        // The action's hash code is passed as the numeric action code. _ID is passed by ref, so
        // the helper may change it during the save.
        if (MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(UpdateAction.GetHashCode(), ref _ID, -1, "", MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name) == false)
        {
          MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

          // RecordVisualizer prefixes the error text with the key and table of the failed record.
          ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, MethodBase.GetCurrentMethod().Name, "DORVOTRO_Administrate");
          return false;
        }

        MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);

        // After the commit, ID is re-read from the first row of the loaded table, so it reflects
        // the key stored there, for example after a new row is inserted.
        _ID = MyDORVOTRO_Tools.GetIntValue(DataTable_.Rows[0][IDFieldName].ToString());
        return true;
      }

      private string RecordVisualizer()
      {
        // For example, IDFieldName "ID", _ID 42 and TableName "Items" give "ID=42 [Items]"
        // followed by a newline.
        return IDFieldName + "=" + this._ID.ToString() + " [" + TableName + "]" + "\n";
      }

      /// <summary>
      /// Returns true for every action, so the check in Update never stops a save.
      /// </summary>
      private bool CheckProperties(ActionTypeENUM UpdateAction)
      {
        return true;
      }

      /// <summary>
      /// Read-only; it changes only through Get, AddNew, Delete and Update.
      /// </summary>
      public int ID
      {
        get { return _ID; }
      }
    }
}

/*
 * Moves data between DataTables and either a SQL Server or a SQL Server Compact database, with a
 * SqlClient and a SqlServerCe variant of each operation. Reads build one batched SELECT from an
 * array of SaveDataToDatabasestruct entries and return one table per entry, in the same order.
 * Saves re-read each updatable table inside a transaction and let the BeforeUpdateDataBase handler
 * inspect or cancel. They then pass the copies with the caller's working tables to
 * SynchronizeTwoDataTable and write them through command-builder adapters. Routing overloads use
 * the Compact connection when it is open, otherwise the SQL Server one. The loading and saving
 * workers clear the shared error properties first and report a failure by filling
 * ErrorDescription, ErrorNumber and sometimes ErrorCommand, then returning false.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.SqlClient;

namespace GalmeBex
{
  public partial class DORVOTRO_Tools
  {
    /// <summary>
    /// Saves WorkingDataTable[i] for each DataStruct[i] not flagged TableIsNotForUpdate, on SQL
    /// Server. The two arrays are matched by index, so WorkingDataTable needs an entry for every
    /// updatable DataStruct index. When oTrans is null the method begins, commits and rolls back
    /// its own ReadCommitted transaction. When a transaction is passed in, every command runs in
    /// it, but ending it is left to the caller even after a failure. Returns true only when every
    /// Update finishes.
    /// </summary>
    public bool SaveDataToDatabase(  SqlConnection DBConnection, SqlTransaction oTrans, int CommandTimeout,
                                     SaveDataToDatabasestruct[] DataStruct, DataTable[] WorkingDataTable,
                                     bool pMakeLog, int OA_UsersID, string ActionSource)
    {
      bool bFlag = true;
      // Index of the entry whose Update is running, used by the SqlException handler to pick the
      // table name and copy passed to AnalizwError. It stays 0 until the update loop starts, so an
      // error raised while filling or synchronising is reported against entry 0.
      int l = 0;
      cleareErrorProps();

      // The licence check is skipped only when ActionSource is "DORVOTRO_Administrate_Tools" and
      // OA_UsersID is 0. Any other user ID or source still goes through the key check.
      if ((ActionSource != "DORVOTRO_Administrate_Tools") || (OA_UsersID != 0))
      {
        // EvaluationCopy or a true HASP_Tools.HaspExists skips HASP_Check. On a failed check its
        // error properties are copied here and nothing is read or opened.
        if ((!EvaluationCopy) && (!HASP_Tools.HaspExists))
          if (!HASP_Tools.HASP_Check())
          { 
            this.ErrorDescription = HASP_Tools.ErrorDescription;
            this.ErrorCommand     = HASP_Tools.ErrorCommand;
            this.ErrorNumber      = HASP_Tools.ErrorNumber;
            return false; 
          }
      }
      
      SqlTransaction oT; //transakcia
      // These three arrays are indexed like DataStruct. Adapter and builder slots for entries
      // flagged TableIsNotForUpdate stay null, which is why the cleanup tests for null. Every temp
      // table is created up front, so each one can be disposed without a check.
      SqlDataAdapter[] DataAdptrs = new SqlDataAdapter[DataStruct.Length];
      SqlCommandBuilder[] DataBldr = new SqlCommandBuilder[DataStruct.Length];
      DataTable[] TempDataTable = new DataTable[DataStruct.Length];
      for (int k = 0; k < DataStruct.Length; k++)
        TempDataTable[k] = new DataTable(); 

      // Ownership of the transaction is decided once here, and every later Commit or Rollback is
      // guarded by oTrans == null, so this method never ends a transaction it was given.
      if (oTrans != null)
        oT = oTrans;
      else
        oT = DBConnection.BeginTransaction(IsolationLevel.ReadCommitted);      
      try
      {
        for (int i = 0; i < DataStruct.Length; i++)
        {
          if (!DataStruct[i].TableIsNotForUpdate)
          {
            string sSelectStr = "";
            // With a table name, ConstructSelectString builds the query and is given no Compact
            // connection or transaction; otherwise a non-empty SQL_SELECT_String is used as is. If
            // both are empty, sSelectStr stays empty, so Fill throws and the general catch handles
            // it.
            if (GetStringValue(DataStruct[i].TableName) != "")
              sSelectStr = ConstructSelectString(DataStruct[i].TableName, DataStruct[i].SQL_SELECT_String, DataStruct[i].WHERE_String, (SqlCeConnection)null, CommandTimeout, (SqlCeTransaction)null);
            else if ((GetStringValue(DataStruct[i].TableName) == "") && (GetStringValue(DataStruct[i].SQL_SELECT_String) != ""))
              sSelectStr = DataStruct[i].SQL_SELECT_String;
            DataAdptrs[i] = new SqlDataAdapter(sSelectStr, DBConnection);
            DataAdptrs[i].SelectCommand.CommandTimeout = CommandTimeout;
            // SqlClient requires a command on a connection with an open local transaction to be
            // enlisted in that transaction, so the select must carry oT.
            DataAdptrs[i].SelectCommand.Transaction = oT;
            DataAdptrs[i].Fill(TempDataTable[i]);
            // The builder derives the INSERT, UPDATE and DELETE commands that Update uses from
            // this select's result columns; UPDATE and DELETE can only be generated when the
            // result includes a primary key or unique column.
            DataBldr[i] = new SqlCommandBuilder(DataAdptrs[i]);
          }
        }

        // Handlers receive the freshly read temp tables before SynchronizeTwoDataTable runs and
        // can stop the save by setting Cancel. An owned transaction is then rolled back, and the
        // finally block still disposes everything.
        if (BeforeUpdateDataBase != null)
        {
          BeforeUpdateDataBaseArgs BUDBParams;
          BUDBParams = new BeforeUpdateDataBaseArgs(false, -1, TempDataTable);
          OnBeforeUpdateDataBase(BUDBParams);
          if (BUDBParams.Cancel)
          {
            if (oTrans == null)
              oT.Rollback();
            return false;
          }
        }

        // All synchronisation finishes before any adapter Update runs, so an exception here means
        // nothing has yet been written by this call.
        for (int i = 0; i < DataStruct.Length; i++)
        {
          if (!DataStruct[i].TableIsNotForUpdate)
            SynchronizeTwoDataTable(1, WorkingDataTable[i], TempDataTable[i], DataStruct[i].ID_FieldName);
        }
        // Updates run in DataStruct order within one transaction, so an earlier entry's rows reach
        // the database before a later entry's (for example a parent table before its children).
        // One failure rolls back all of an owned transaction.
        for (int i = 0; i < DataStruct.Length; i++)
        {
          l = i;
          if (!DataStruct[i].TableIsNotForUpdate)
            DataAdptrs[i].Update(TempDataTable[i]);
        }
        if (oTrans == null)
          oT.Commit();
      }
      catch (SqlException SQLExp)
      {
        if (oTrans == null)
          oT.Rollback();
        // Each SqlError is appended to ErrorDescription as AnalizwError's text for entry l, then
        // the error number in brackets, then its message, as in "<analysis>[number] message".
        SqlErrorCollection SQLErrs = SQLExp.Errors;
        StringBuilder ErrMsg = new StringBuilder();
        Exception InnerEx = SQLExp.InnerException;
        
        this.ErrorDescription = ""; ;
        foreach (SqlError SQLErr in SQLErrs)
        {
          this.ErrorDescription = this.ErrorDescription + AnalizwError(SQLErr.Number, SQLErr.Message, DataStruct[l].TableName, TempDataTable[l], DBConnection, oT, CommandTimeout) + "[" + SQLErr.Number + "] " + SQLErr.Message ;
          this.ErrorNumber = 51109;  // System Error
        }
        bFlag = false;
      }
      catch (System.Exception exp)
      {
        if (oTrans == null)
          oT.Rollback();
        // Non-SQL failures, such as an empty select string or an error from
        // SynchronizeTwoDataTable, keep only the exception message.
        this.ErrorNumber = 51109;  // System Error
        this.ErrorDescription = exp.Message;
        bFlag = false;
      }
      finally
      {
        // Runs on success, on failure and on the cancel return alike. The temp tables that were
        // handed to BeforeUpdateDataBase handlers are disposed here, so handlers cannot use them
        // after the event.
        for (int i = 0; i < DataStruct.Length; i++)
        {
          if (!DataStruct[i].TableIsNotForUpdate)
          {
            if (DataAdptrs[i] != null)
              DataAdptrs[i].Dispose();
            if (DataBldr[i] != null)
              DataBldr[i].Dispose();
          }
          TempDataTable[i].Dispose();
        }
      }
      return bFlag;
    }
    /// <summary>
    /// SQL Server Compact counterpart of the overload above, with the same arguments and flow. No
    /// timeout is set on the select; CommandTimeout only reaches ConstructSelectString and
    /// CeAnalizwError.
    /// </summary>
    public bool SaveDataToDatabase(  SqlCeConnection DBCeConnection, SqlCeTransaction oCeTrans, int CommandTimeout,
                                     SaveDataToDatabasestruct[] DataStruct, DataTable[] WorkingDataTable,
                                     bool pMakeLog, int OA_UsersID, string ActionSource)
    {
      bool bFlag = true;
      int l = 0;
      cleareErrorProps();
      if ((ActionSource != "DORVOTRO_Administrate_Tools") || (OA_UsersID != 0))
      {
        if ((!EvaluationCopy) && (!HASP_Tools.HaspExists))
          if (!HASP_Tools.HASP_Check())
          {
            this.ErrorDescription = HASP_Tools.ErrorDescription;
            this.ErrorCommand = HASP_Tools.ErrorCommand;
            this.ErrorNumber = HASP_Tools.ErrorNumber;
            return false;
          }
      }
      SqlCeTransaction oT;
      SqlCeDataAdapter[] DataAdptrs = new SqlCeDataAdapter[DataStruct.Length];
      SqlCeCommandBuilder[] DataBldr = new SqlCeCommandBuilder[DataStruct.Length];
      DataTable[] TempDataTable = new DataTable[DataStruct.Length];
      for (int k = 0; k < DataStruct.Length; k++)
        TempDataTable[k] = new DataTable();

      if (oCeTrans != null)
        oT = oCeTrans;
      else
        oT = DBCeConnection.BeginTransaction(IsolationLevel.ReadCommitted);      
      try
      {
        for (int i = 0; i < DataStruct.Length; i++)
        {
          if (!DataStruct[i].TableIsNotForUpdate)
          {
            string sSelectStr = "";
            if (GetStringValue(DataStruct[i].TableName) != "")
              sSelectStr = ConstructSelectString(DataStruct[i].TableName, DataStruct[i].SQL_SELECT_String, DataStruct[i].WHERE_String, DBCeConnection, CommandTimeout, oCeTrans);
            else if ((GetStringValue(DataStruct[i].TableName) == "") && (GetStringValue(DataStruct[i].SQL_SELECT_String) != ""))
              sSelectStr = DataStruct[i].SQL_SELECT_String;
            DataAdptrs[i] = new SqlCeDataAdapter(sSelectStr, DBCeConnection);
            // The select is enlisted in oT, whether that is the caller's transaction or the one
            // just begun.
            DataAdptrs[i].SelectCommand.Transaction = oT;
            DataAdptrs[i].Fill(TempDataTable[i]);
            DataBldr[i] = new SqlCeCommandBuilder(DataAdptrs[i]);
          }
        }
        if (BeforeUpdateDataBase != null)
        {
          BeforeUpdateDataBaseArgs BUDBParams;
          BUDBParams = new BeforeUpdateDataBaseArgs(false, -1, TempDataTable);
          OnBeforeUpdateDataBase(BUDBParams);
          if (BUDBParams.Cancel)
          {
            if (oCeTrans == null)
              oT.Rollback();
            return false;
          }
        }
        for (int i = 0; i < DataStruct.Length; i++)
        {
          if (!DataStruct[i].TableIsNotForUpdate)
            SynchronizeTwoDataTable(1, WorkingDataTable[i], TempDataTable[i], DataStruct[i].ID_FieldName);
        }
        for (int i = 0; i < DataStruct.Length; i++)
        {
          l = i;
          if (!DataStruct[i].TableIsNotForUpdate)
          {
            // Each Update has its own handler. On a failure it reports the error, rolls back an
            // owned transaction, disposes every adapter, builder and temp table, and returns false
            // without reaching the later entries or the outer handlers.
            try
            {
              DataAdptrs[i].Update(TempDataTable[i]);
            }
            catch (SqlCeException SQLExp)
            {
              if (oCeTrans == null)
                oT.Rollback();
              SqlCeErrorCollection SQLErrs = SQLExp.Errors;
              StringBuilder ErrMsg = new StringBuilder();
              Exception InnerEx = SQLExp.InnerException;
              this.ErrorDescription = "";
              foreach (SqlCeError SQLErr in SQLErrs)
              {
                // CeAnalizwError receives each SqlCeError's native error number and its
                // ErrorParameters, where the SQL Server overload passes the error number and
                // message.
                this.ErrorDescription = this.ErrorDescription + CeAnalizwError(SQLErr.NativeError, SQLErr.ErrorParameters, DataStruct[l].TableName, TempDataTable[l], DBCeConnection, oT, CommandTimeout) + "[" + SQLErr.NativeError + "] " + SQLErr.Message;
                this.ErrorNumber = 51109;  // System Error
              }
              for (int j = 0; j < DataStruct.Length; j++)
              {
                if (!DataStruct[j].TableIsNotForUpdate)
                {
                  DataAdptrs[j].Dispose();
                  DataBldr[j].Dispose();
                }
                TempDataTable[j].Dispose();
              }
              return false;
            }
            catch (System.Exception exp)
            {
              if (oCeTrans == null)
                oT.Rollback();
              this.ErrorDescription = exp.Message;
              this.ErrorNumber = 51109;  // System Error
              for (int j = 0; j < DataStruct.Length; j++)
              {
                if (!DataStruct[j].TableIsNotForUpdate)
                {
                  DataAdptrs[j].Dispose();
                  DataBldr[j].Dispose();
                }
                TempDataTable[j].Dispose();
              }
              return false;
            }
          }
        }
        if (oCeTrans == null)
          oT.Commit();
      }
      catch (SqlCeException SQLExp)
      {
        // Reached for failures in the fill, event and synchronisation steps. Since l is still 0
        // then, errors are attributed to entry 0.
        if (oCeTrans == null)
          oT.Rollback();
        SqlCeErrorCollection SQLErrs = SQLExp.Errors;
        StringBuilder ErrMsg = new StringBuilder();
        Exception InnerEx = SQLExp.InnerException;
        this.ErrorDescription = "";
        foreach (SqlCeError SQLErr in SQLErrs)
        {
          this.ErrorDescription = this.ErrorDescription + CeAnalizwError(SQLErr.NativeError, SQLErr.ErrorParameters, DataStruct[l].TableName, TempDataTable[l], DBCeConnection, oT, CommandTimeout) + "[" + SQLErr.NativeError + "] " + SQLErr.Message;
          this.ErrorNumber = 51109;  // System Error
        }
        bFlag = false;
      }
      catch (System.Exception exp)
      {
        if (oCeTrans == null)
          oT.Rollback();
        this.ErrorNumber = 51109;  // System Error
        this.ErrorDescription = exp.Message;
        bFlag = false;
      }
      // This cleanup sits after the try rather than in a finally. It runs after a commit or after
      // either outer catch, while the inner catches dispose on their own and return early.
      for (int i = 0; i < DataStruct.Length; i++)
      {
        if (!DataStruct[i].TableIsNotForUpdate)
        {
          if (DataAdptrs[i] != null)
            DataAdptrs[i].Dispose();
          if (DataBldr[i] != null)
            DataBldr[i].Dispose();
        }
        TempDataTable[i].Dispose();
      }
      return bFlag;
    }
    /// <summary>
    /// Routes to the Compact worker when DBCeConnection is open, and otherwise to the SQL Server
    /// worker when DBConnection is open. With neither open it returns false without clearing or
    /// setting the error properties, so they still hold whatever an earlier call left.
    /// </summary>
    public bool FillDataTableFromDatabase(string SQLSelectString, DataTable DataTableForRezult,
                                          SqlCeConnection DBCeConnection, SqlConnection DBConnection, int CommandTimeout,
                                          SqlCeTransaction oCeTrans, SqlTransaction oTrans)
    {
      if (DBCeConnection != null && DBCeConnection.State == System.Data.ConnectionState.Open)
        return FillDataTableFromDatabase(SQLSelectString, DataTableForRezult,
                                         DBCeConnection, CommandTimeout, oCeTrans);
      else
      {
        if(DBConnection != null && DBConnection.State == System.Data.ConnectionState.Open)
          return FillDataTableFromDatabase(SQLSelectString, DataTableForRezult,
                                           DBConnection, CommandTimeout, oTrans);
        else return false;
      }
    }
    /// <summary>
    /// Replaces the rows of DataTableForRezult with the result of SQLSelectString, enlisting the
    /// select in oTrans when one is given. Clear removes rows but keeps columns, so a reused table
    /// keeps its schema, and Fill adds any columns that are missing. For a SqlException, only the
    /// first error's message is kept, with the query in ErrorCommand.
    /// </summary>
    public bool FillDataTableFromDatabase(  string SQLSelectString, DataTable DataTableForRezult,
                                            SqlConnection DBConnection, int CommandTimeout, SqlTransaction oTrans)
    {
      cleareErrorProps();
      SqlDataAdapter DataAdapterForMaterial;
      if (DataTableForRezult != null && DataTableForRezult.Rows.Count > 0)
      {
        DataTableForRezult.Clear();
      }

      // Creating the adapter has its own try, so a failure there is reported before Fill is
      // attempted. Both blocks record the query in ErrorCommand.
      try
      {
        DataAdapterForMaterial = new SqlDataAdapter(SQLSelectString, DBConnection);
        DataAdapterForMaterial.SelectCommand.CommandTimeout = CommandTimeout;
        if (oTrans != null)
          DataAdapterForMaterial.SelectCommand.Transaction = oTrans;
      }
      catch (SqlException SQLExp)
      {
        this.ErrorDescription = SQLExp.Errors[0].Message;
        this.ErrorCommand     = SQLSelectString;
        this.ErrorNumber      = 51109;  // System Error
        return false;
      }
      catch (System.Exception exp)
      {
        this.ErrorNumber = 51109;  // System Error
        this.ErrorDescription = exp.Message;
        this.ErrorCommand = SQLSelectString;
        return false;
      }
      try
      {
        // A null DataTableForRezult passes the Clear check but makes Fill throw, which ends in the
        // general catch below.
        DataAdapterForMaterial.Fill(DataTableForRezult);
      }
      catch (SqlException SQLExp)
      {
        this.ErrorDescription = SQLExp.Errors[0].Message;
        this.ErrorCommand = SQLSelectString;
        this.ErrorNumber = 51109;  // System Error
        return false;
      }
      catch (System.Exception exp)
      {
        this.ErrorCommand = SQLSelectString;
        this.ErrorNumber = 51109;  // System Error
        // AnalizwError gets no table, connection or transaction here, only ErrorNumber and the
        // exception message.
        this.ErrorDescription = AnalizwError(this.ErrorNumber, exp.Message, "", null, null, null, 0);
        return false;
      }
      return true;
    }
    /// <summary>
    /// Compact counterpart with the same clearing and error reporting. Adapter creation and Fill
    /// share one try, and no command timeout is set.
    /// </summary>
    public bool FillDataTableFromDatabase(  string SQLSelectString, DataTable DataTableForRezult,
                                            SqlCeConnection DBCeConnection, int CommandTimeout, SqlCeTransaction oCeTrans)
    {
      cleareErrorProps();
      if (DataTableForRezult != null && DataTableForRezult.Rows.Count > 0)
      {
        DataTableForRezult.Clear();
      }
      try
      {
        SqlCeDataAdapter DataAdapterForMaterial = new SqlCeDataAdapter(SQLSelectString, DBCeConnection);
        if (oCeTrans != null)
          DataAdapterForMaterial.SelectCommand.Transaction = oCeTrans;
        DataAdapterForMaterial.Fill(DataTableForRezult);
      }
      catch (SqlCeException SQLExp)
      {
        this.ErrorDescription = SQLExp.Errors[0].Message;
        this.ErrorCommand = SQLSelectString;
        this.ErrorNumber = 51109;  // System Error
        return false;
      }
      catch (System.Exception exp)
      {
        this.ErrorCommand = SQLSelectString;
        this.ErrorNumber = 51109;  // System Error
        this.ErrorDescription = AnalizwError(this.ErrorNumber, exp.Message, "", null, null, null, 0);
        return false;
      }
      return true;
    }
    /// <summary>
    /// Makes sure a WHERE clause starts with the keyword. "Id = 5" becomes "WHERE Id = 5". " where
    /// Id = 5" is longer than five characters after trimming and starts with "WHERE " ignoring
    /// case, so it is returned unchanged, leading blank included. Null or empty gives "", which
    /// callers can always concatenate. The length test guards Substring(0, 6).
    /// </summary>
    public string GlueWHERE(string SourceString)
    {
      if (SourceString != null && SourceString != "")
      {
        if (SourceString.TrimStart().Length > 5)
        {
          string FW6 = SourceString.TrimStart().Substring(0, 6).ToUpper();
          if (FW6 == "WHERE ") return SourceString;
        }
        return "WHERE " + SourceString;
      }
      return "";
    }
    /// <summary>
    /// Same rule with the nine-character prefix "GROUP BY ", guarded by the length test &gt; 8.
    /// "Name" gives "GROUP BY Name", while "group by Name" is kept as is.
    /// </summary>
    public string GlueGROUPBY(string SourceString)
    {
      if (SourceString != null && SourceString != "")
      {
        if (SourceString.TrimStart().Length > 8)
        {
          string FW6 = SourceString.TrimStart().Substring(0, 9).ToUpper();
          if (FW6 == "GROUP BY ") return SourceString;
        }
        return "GROUP BY " + SourceString;
      }
      return "";
    }
    /// <summary>
    /// Same as GlueGROUPBY with the prefix "ORDER BY ". "Id DESC" becomes "ORDER BY Id DESC", and
    /// null or empty gives "".
    /// </summary>
    public string GlueORDERBY(string SourceString)
    {
      if (SourceString != null && SourceString != "")
      {
        if (SourceString.TrimStart().Length > 8)
        {
          string FW6 = SourceString.TrimStart().Substring(0, 9).ToUpper();
          if (FW6 == "ORDER BY ") return SourceString;
        }
        return "ORDER BY " + SourceString;
      }
      return "";
    }
    /// <summary>
    /// Routes like FillDataTableFromDatabase and passes on the ref adapter that matches the chosen
    /// connection. The SQL Server worker below assigns DBDataAdapter, so the caller gets back the
    /// adapter that ran the batch.
    /// </summary>
    public bool ReadDataFromDatabase(int ZeroForInseretOneRecordIntoFirstDT,
                                     SaveDataToDatabasestruct[] DataStruct, DataTable[] WorkingDataTable,
                                     SqlCeConnection DBCeConnection, ref SqlCeDataAdapter DBCeDataAdapter, SqlCeTransaction oCeTrans,
                                     SqlConnection DBConnection, ref SqlDataAdapter DBDataAdapter, SqlTransaction oTrans,
                                     int CommandTimeout)
    {
      if (DBCeConnection != null && DBCeConnection.State == System.Data.ConnectionState.Open)
        return ReadDataFromDatabase(ZeroForInseretOneRecordIntoFirstDT, DBCeConnection, DataStruct, WorkingDataTable,
                                    ref DBCeDataAdapter, oCeTrans, CommandTimeout);
      else
      {
        if(DBConnection != null && DBConnection.State == System.Data.ConnectionState.Open)
          return ReadDataFromDatabase(ZeroForInseretOneRecordIntoFirstDT, DBConnection, DataStruct, WorkingDataTable,
                                      ref DBDataAdapter, oTrans, CommandTimeout);
        else return false;
      }
    }
    /// <summary>
    /// Same routing with no adapter handed back; with neither connection open it returns false.
    /// </summary>
    public bool ReadDataFromDatabase(int ZeroForInseretOneRecordIntoFirstDT,
                                     SaveDataToDatabasestruct[] DataStruct, DataTable[] WorkingDataTable,
                                     SqlCeConnection DBCeConnection, SqlCeTransaction oCeTrans,
                                     SqlConnection DBConnection, SqlTransaction oTrans, 
                                     int CommandTimeout)
    {
      if (DBCeConnection != null && DBCeConnection.State == System.Data.ConnectionState.Open)
        return ReadDataFromDatabase(ZeroForInseretOneRecordIntoFirstDT, DBCeConnection, DataStruct, 
                                    WorkingDataTable, oCeTrans, CommandTimeout);
      else
      {
        if(DBConnection != null && DBConnection.State == System.Data.ConnectionState.Open)
          return ReadDataFromDatabase(ZeroForInseretOneRecordIntoFirstDT, DBConnection, DataStruct, WorkingDataTable,
                                      oTrans, CommandTimeout);
        else return false;
      }
    }
    /// <summary>
    /// Reads every DataStruct entry with one batched command and puts result set i into
    /// WorkingDataTable[i], so the batch must yield exactly one result set per entry, in order.
    /// DBDataAdapter is replaced by the new adapter before Fill, so it holds that adapter even when
    /// Fill fails.
    /// </summary>
    public bool ReadDataFromDatabase(int ZeroForInseretOneRecordIntoFirstDT, SqlConnection DBConnection, 
                                     SaveDataToDatabasestruct[] DataStruct, DataTable[] WorkingDataTable,
                                     ref SqlDataAdapter DBDataAdapter, SqlTransaction oTrans, int CommandTimeout)
    {
      cleareErrorProps();
      string SQLSelectString = "";
      for (int i = 0; i < DataStruct.Length; i++)
      {
        // An entry with neither a query nor a table name still adds a one-column placeholder
        // result, which keeps result-set indexes aligned with DataStruct. A custom
        // SQL_SELECT_String is trimmed and followed by the glued clauses, so it must not already
        // contain clauses that the WHERE, GROUP BY or ORDER BY fields also supply.
        if (GetStringValue(DataStruct[i].SQL_SELECT_String) == "" && GetStringValue(DataStruct[i].TableName) == "")
          SQLSelectString = SQLSelectString + @"SELECT '' ; ";
        else if (GetStringValue(DataStruct[i].SQL_SELECT_String) == "")
        {
          // Without a custom query, the SELECT is built from TableName. Its brackets are stripped
          // and the whole name is wrapped once. A positive SELECT_TOP_RecordsCount adds TOP (n),
          // and empty WHERE, GROUP BY or ORDER BY parts add nothing.
          string TopStr = "";
          if(DataStruct[i].SELECT_TOP_RecordsCount > 0)
            TopStr = " TOP (" + DataStruct[i].SELECT_TOP_RecordsCount.ToString() + ")" ;
          // For TableName "Orders", a count of 10 and WHERE_String "Id > 5", this appends " SELECT
          // TOP (10) * FROM [Orders]  WHERE Id > 5  ; ".
          SQLSelectString = SQLSelectString + " SELECT " + TopStr + " * FROM [" + DataStruct[i].TableName.Replace(@"[","").Replace(@"]","") + @"]  "  +
                            GlueWHERE(DataStruct[i].WHERE_String) + " " + 
                            GlueGROUPBY(DataStruct[i].GROUPBY_String) + " " +
                            GlueORDERBY(DataStruct[i].ORDERBY_String) + @"; ";  
        }
        else
          SQLSelectString = SQLSelectString + DataStruct[i].SQL_SELECT_String.Trim()  + " " +
                            GlueWHERE(DataStruct[i].WHERE_String) + " " + 
                            GlueGROUPBY(DataStruct[i].GROUPBY_String) + " " +
                            GlueORDERBY(DataStruct[i].ORDERBY_String) + @"; ";  

      }
      // Every entry ends with "; ", so dropping the last two characters removes the final
      // separator.
      SQLSelectString = SQLSelectString.Substring(0,SQLSelectString.Length - 2);
      DataSet _DataSet = new DataSet();
      try
      {
        DBDataAdapter = new SqlDataAdapter(SQLSelectString, DBConnection);
        DBDataAdapter.SelectCommand.CommandTimeout = CommandTimeout;
        if (oTrans != null)
          DBDataAdapter.SelectCommand.Transaction = oTrans;
        // Fill creates one DataTable per result set in _DataSet.Tables, in batch order.
        DBDataAdapter.Fill(_DataSet);
        for (int i = 0; i < DataStruct.Length; i++)
        {
          // The tables are assigned as they are and still belong to _DataSet; the overload below
          // copies them instead.
          WorkingDataTable[i] = _DataSet.Tables[i];
        }
        if (ZeroForInseretOneRecordIntoFirstDT == 0)
        {   // vlozenie prveho prazdneho zaznamu 
          // The added row holds DBNull or the column defaults, and its RowState is Added.
          WorkingDataTable[0].Rows.Add();
        }
      }
      catch (SqlException SQLExp)
      {
        this.ErrorDescription = SQLExp.Errors[0].Message;
        this.ErrorCommand     = SQLSelectString;
        this.ErrorNumber      = 51109;  // System Error
        return false;
      }
      catch (System.Exception exp)
      {
        this.ErrorCommand = SQLSelectString;
        this.ErrorNumber = 51109;  // System Error
        this.ErrorDescription = AnalizwError(this.ErrorNumber, exp.Message, "", null, null, null, 0);
        return false;
      }
      return true;
    }
    /// <summary>
    /// Builds the same batch, but the caller gets no adapter back. Each result table is copied out
    /// of a DataSet that is disposed when the read ends. Here each entry ends with " ; ", which is
    /// why three characters are trimmed. When WorkingDataTable is null, the adapter is created but
    /// no query runs, and true is returned.
    /// </summary>
    public bool ReadDataFromDatabase(int ZeroForInseretOneRecordIntoFirstDT, SqlConnection DBConnection, 
                                     SaveDataToDatabasestruct[] DataStruct, DataTable[] WorkingDataTable,
                                     SqlTransaction oTrans, int CommandTimeout)
    {
      cleareErrorProps();
      string SQLSelectString = "";
      for (int i = 0; i < DataStruct.Length; i++)
      {
        if (GetStringValue(DataStruct[i].SQL_SELECT_String) == "" && GetStringValue(DataStruct[i].TableName) == "") 
          SQLSelectString = SQLSelectString + @"SELECT '' ; ";
        else if (GetStringValue(DataStruct[i].SQL_SELECT_String) == "")
        {
          string TopStr = "";
          if(DataStruct[i].SELECT_TOP_RecordsCount > 0)
            TopStr = " TOP (" + DataStruct[i].SELECT_TOP_RecordsCount.ToString() + ")" ;
          SQLSelectString = SQLSelectString + " SELECT " + TopStr + " * FROM [" + DataStruct[i].TableName.Replace(@"[","").Replace(@"]","") + @"]  "  +
                            GlueWHERE(DataStruct[i].WHERE_String)   + " " + 
                            GlueGROUPBY(DataStruct[i].GROUPBY_String) + " " +
                            GlueORDERBY(DataStruct[i].ORDERBY_String) + @" ; ";  
        }
        else
          SQLSelectString = SQLSelectString + DataStruct[i].SQL_SELECT_String.Trim() + " " +
                            GlueWHERE(DataStruct[i].WHERE_String)   + " " + 
                            GlueGROUPBY(DataStruct[i].GROUPBY_String) + " " +
                            GlueORDERBY(DataStruct[i].ORDERBY_String) + @" ; "; 
      }
      SQLSelectString = SQLSelectString.Substring(0,SQLSelectString.Length - 3);
      try
      {
        SqlDataAdapter DataAdapterForMaterial = new SqlDataAdapter(SQLSelectString, DBConnection);
        DataAdapterForMaterial.SelectCommand.CommandTimeout = CommandTimeout;
        if (oTrans != null)
          DataAdapterForMaterial.SelectCommand.Transaction = oTrans;
        if(WorkingDataTable!=null)
        {
          using (DataSet _DataSet = new DataSet())
          {
            DataAdapterForMaterial.Fill(_DataSet);
            // This loop follows the number of result sets returned, not DataStruct.Length, so
            // WorkingDataTable needs room for every result set the batch yields.
            for (int i = 0; i < _DataSet.Tables.Count; i++)
            {
              // Copy keeps the schema and rows and detaches the table from _DataSet, so the copy
              // stays usable after the using block disposes the set.
              WorkingDataTable[i] = _DataSet.Tables[i].Copy();
            }
            if (ZeroForInseretOneRecordIntoFirstDT == 0)
            {   // vlozenie prveho prazdneho zaznamu 
              WorkingDataTable[0].Rows.Add();
            }
          }
        }
      }
      catch (SqlException SQLExp)
      {
        this.ErrorDescription = SQLExp.Errors[0].Message;
        this.ErrorCommand     = SQLSelectString;
        this.ErrorNumber      = 51109;  // System Error
        return false;
      }
      catch (System.Exception exp)
      {
        this.ErrorCommand = SQLSelectString;
        this.ErrorNumber = 51109;  // System Error
        this.ErrorDescription = AnalizwError(this.ErrorNumber, exp.Message, "", null, null, null, 0);
        return false;
      }
      return true;
    }
  }
}

/*
 * Loads one transaction's outgoing links, the transactions on both ends of those links and the
 * transaction's own header fields, and writes back link changes. GetByID stores the ID and
 * database, then GetProperties reads four result sets in one ReadDataFromDatabase call into the
 * shared WorkingDataTable array. Callers edit the RelatedTransactions table, and Update calls
 * SetProperties to make the link rows in DataTable_ match it. Update then saves the same
 * four-entry arrays inside a database transaction. Update needs GetByID to have run first, because
 * it uses the arrays and ActiveDatabase that GetProperties sets.
 */
using System;
using System.IO;
using System.Data;
using System.Reflection;
using GalmeBex;

namespace OA_BusinessObject
{
  [System.Runtime.InteropServices.ComVisible(true)]
  public class TransactionLinks
  {
    private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
    private DataTable DataTable_ = new DataTable();
    public string TableName = "OA_TransactionLinks";
    public string IDFieldName = "OA_TransactionLinksID";
    private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
    private DataTable[] WorkingDataTableForList;

    /// <summary>
    /// Set by GetByID; every later call reads connections, transactions and error lists from it.
    /// </summary>
    private DataBase ActiveDatabase;
    /// <summary>
    /// Transactions that this transaction links to, as rows of ViewOA_Transactions; SetProperties
    /// treats this table as the wanted set of links.
    /// </summary>
    public DataTable RelatedTransactions = new DataTable();
    /// <summary>
    /// Transactions whose links point at this transaction; it is read but never written back.
    /// </summary>
    public DataTable DependOnTransaction = new DataTable();

    private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
    private DataTable[] WorkingDataTable;

    private int _ID;
    public int ID { get { return _ID; } set { _ID = value; } }

    public DateTime TransactionDate;
    public string TransactionComment;
    public string TransactionDocumentNumber;
    public double Amount;
    public int OA_CurrenciesID;

    /// <summary>
    /// Filled from the transaction row and used to look up the TransactionType name.
    /// </summary>
    public int _OA_TransactionTypesID;
    public string TransactionType;

    /// <summary>
    /// Passed by ref to DB_BeginTransaction, and the value it leaves is passed to the matching
    /// commit or rollback.
    /// </summary>
    private bool IsExternalDBTransaction = false;

    /// <summary>
    /// Loads everything for transaction pID; returns false when the link table is not readable or
    /// the read fails.
    /// </summary>
    public bool GetByID(int pID, DataBase pActiveDataBase)
    {
      _ID = pID;
      ActiveDatabase = pActiveDataBase;
      return GetProperties();
    }

    private bool GetProperties()
    {
      if (!ActiveDatabase.IsTableReadable("OA_TransactionLinks", ""))
      {
        return false;
      }
      // Entry 0 holds the link rows, 1 the related transactions, 2 the depending transactions and
      // 3 the transaction header; later code uses these fixed indexes.
      MySaveDataToDatabase = new DORVOTRO_Tools.SaveDataToDatabasestruct[4];
      WorkingDataTable = new DataTable[4];

      MySaveDataToDatabase[0].TableName = TableName;
      MySaveDataToDatabase[0].ID_FieldName = IDFieldName;
      MySaveDataToDatabase[0].WHERE_String = "[OA_TransactionsID]=" + _ID.ToString();

      // On the compact edition the view's SQL text is read from OA_Views and inlined as a derived
      // table; otherwise the named view is queried directly.
      if (ActiveDatabase.isDBCompactEdition)
      {
        string ViewDeclaration = MyDORVOTRO_Tools.GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'ViewOA_Transactions'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

        // For a link row (5, 9), loading ID 5 puts transaction 9 here, and loading ID 9 puts
        // transaction 5 in the depending set at entry 2. For ID 0 the filter is just "= 0" instead
        // of a subquery.
        MySaveDataToDatabase[1].SQL_SELECT_String = "SELECT * FROM (" + ViewDeclaration + " ) AS RelatedTransactions WHERE [OA_TransactionsID]" + ((ID == 0) ? " = 0" : " IN (SELECT [OA_TransactionsIDLink] FROM [OA_TransactionLinks] WHERE [OA_TransactionsID]=" + _ID.ToString() + ")");
        MySaveDataToDatabase[1].TableIsNotForUpdate = true;

        MySaveDataToDatabase[2].SQL_SELECT_String = "SELECT * FROM (" + ViewDeclaration + " ) AS DependingTransactions WHERE [OA_TransactionsID]" + ((ID == 0) ? " = 0" : " IN (SELECT [OA_TransactionsID] FROM [OA_TransactionLinks] WHERE [OA_TransactionsIDLink]=" + _ID.ToString() + ")");
        MySaveDataToDatabase[2].TableIsNotForUpdate = true;
      }
      else
      {
        MySaveDataToDatabase[1].SQL_SELECT_String = "SELECT * FROM [ViewOA_Transactions] WHERE [OA_TransactionsID] " + ((ID == 0) ? " = 0" : " IN (SELECT [OA_TransactionsIDLink] FROM [OA_TransactionLinks] WHERE [OA_TransactionsID]=" + _ID.ToString() + ")");
        MySaveDataToDatabase[1].TableIsNotForUpdate = true;

        MySaveDataToDatabase[2].SQL_SELECT_String = "SELECT * FROM [ViewOA_Transactions] WHERE [OA_TransactionsID] " + ((ID == 0) ? " = 0" : " IN (SELECT [OA_TransactionsID] FROM [OA_TransactionLinks] WHERE [OA_TransactionsIDLink]=" + _ID.ToString() + ")");
        MySaveDataToDatabase[2].TableIsNotForUpdate = true;
      }

      MySaveDataToDatabase[3].TableName = TableName;
      MySaveDataToDatabase[3].SQL_SELECT_String = "SELECT OA_TransactionsID,Comment,DocumentalConfirm,Delay,DocumentNumber,TransactionDate,CreateDate,LastUpdateDate,OA_UsersID,OA_TransactionTypesID,OA_DepartmentsID,IsStartBalance,Amount,OA_CurrenciesID,HasEntries FROM OA_Transactions ";
      MySaveDataToDatabase[3].ID_FieldName = "OA_TransactionsID";
      MySaveDataToDatabase[3].WHERE_String = "WHERE OA_TransactionsID= " + _ID;
      // Entries 1 to 3 are marked not for update, so only entry 0 can be written back by Update.
      MySaveDataToDatabase[3].TableIsNotForUpdate = true;



      if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
      {
        ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetProperties", "DORVOTRO_Accounting", 0);
        return false;
      }

      DataTable_ = WorkingDataTable[0];
      RelatedTransactions = WorkingDataTable[1];
      DependOnTransaction = WorkingDataTable[2];

      // If the transaction row is missing, the header fields keep whatever values they held
      // before.
      if (WorkingDataTable[3].Rows.Count != 0)
      {
        // A null date is skipped and leaves the previous TransactionDate in place; a non-null date
        // is parsed from its string form.
        if(!DBNull.Value .Equals(WorkingDataTable[3].Rows[0]["TransactionDate"]))
          TransactionDate = DateTime.Parse(WorkingDataTable[3].Rows[0]["TransactionDate"].ToString());

        TransactionComment = WorkingDataTable[3].Rows[0]["Comment"].ToString().Trim();
        TransactionDocumentNumber = WorkingDataTable[3].Rows[0]["DocumentNumber"].ToString().Trim();
        Amount = MyDORVOTRO_Tools.GetDoubleValue(WorkingDataTable[3].Rows[0]["Amount"].ToString(),8);
        OA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[3].Rows[0]["OA_CurrenciesID"].ToString());

        _OA_TransactionTypesID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTable[3].Rows[0]["OA_TransactionTypesID"].ToString());
        // Reset first so that an ID of zero or a failed lookup leaves the type name empty.
        TransactionType = "";
        if (_OA_TransactionTypesID > 0)
        {
          DataTable dtTransactionType = new DataTable();
          if (MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT Name,GUID,ContainsManagerialInformation FROM OA_TransactionTypes " +
            "WHERE OA_TransactionTypesID=" + _OA_TransactionTypesID, dtTransactionType, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans))
          {
            TransactionType = dtTransactionType.Rows[0]["Name"].ToString();
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Update TransactionLink
    /// </summary>
    /// <returns></returns>
    public bool Update()
    {
      // With ID zero no transaction is loaded, so an error is logged and Update fails.
      if (_ID == 0)
      {
        ActiveDatabase.ErrorAdd(51020, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "Update", "DORVOTRO_Administrate", 0);
        return false;
      }

      // When SetProperties reports no change, Update returns true without touching the database.
      if (!SetProperties()) return true;

      // Any error already recorded on the database, including ones from earlier calls, blocks the
      // save.
      if (ActiveDatabase.ErrorsCount() != 0) return false;

      if (!ActiveDatabase.IsActionEnable(ActionTypeENUM.ActionType_Update, "", TableName, DataTable_)) return false;

      MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

      bool isOKSaveData = MyDORVOTRO_Tools.SaveDataToDatabase(MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, this.GetType().Name);

      if (!isOKSaveData)
      {
        // The rollback runs before the error is logged, so the logged message describes a save
        // that has already been undone.
        MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
        ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "Update", "DORVOTRO_Administrate", 0);
        return false;
      }

      MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
      return true;
    }

    /// <summary>
    /// Dataline identificator
    /// </summary>
    /// <returns></returns>
    private string RecordVisualizer()
    {
      return IDFieldName + "=" + _ID.ToString() + "\n";
    }


    /// <summary>
    /// Reconciles the link rows with RelatedTransactions in three passes: remove, add, then drop
    /// self-links. It returns true only if some row changed. Permission for delete or add is
    /// checked once, before the first change of any kind.
    /// </summary>
    private bool SetProperties()
    {
      bool Modified = false;

      //-----remove link
      foreach (DataRow dr in DataTable_.Rows)
      {
        // Only rows whose source is this transaction are considered; a row whose target is no
        // longer in RelatedTransactions is deleted.
        if (MyDORVOTRO_Tools.GetIntValue(dr["OA_TransactionsID"].ToString()) == _ID)
        {
          int Index = MyDORVOTRO_Tools.FindInDataTable(RelatedTransactions, "OA_TransactionsID", dr["OA_TransactionsIDLink"].ToString(), 0, false);
          if (Index == -1)
          {
            if (!Modified && !ActiveDatabase.IsActionEnable(ActionTypeENUM.ActionType_Delete, "", TableName, DataTable_))
              return true;
            Modified = true;
            dr.Delete();
          }
        }
      }
      // Commits the row states; rows marked deleted are taken out of the table here.
      DataTable_.AcceptChanges();

      //-----add new linkages
      foreach (DataRow dr in RelatedTransactions.Rows)
      {
        // For ID 5 and related transaction 9 the filter is "OA_TransactionsID=5 AND
        // OA_TransactionsIDLink=9"; an empty result means the link is new.
        DataRow[] drFind = DataTable_.Select("OA_TransactionsID=" + _ID + " AND OA_TransactionsIDLink=" + MyDORVOTRO_Tools.GetIntValue(dr["OA_TransactionsID"].ToString()));
        if (drFind.Length == 0)
        {
          if (!Modified && !ActiveDatabase.IsActionEnable(ActionTypeENUM.ActionType_Addnew, "", TableName, DataTable_))
            return true;
          Modified = true;

          // The new row gets this transaction as its source and the related transaction as its
          // target.
          DataRow drLink = DataTable_.NewRow();
          drLink["OA_TransactionsID"] = _ID;
          drLink["OA_TransactionsIDLink"] = dr["OA_TransactionsID"];
          DataTable_.Rows.Add(drLink);
        }
      }

      //--- Delete Loop -- self referenceces
      foreach (DataRow dr in DataTable_.Select())
      {
        if (MyDORVOTRO_Tools.GetIntValue(dr["OA_TransactionsID"].ToString()) == _ID &&
          MyDORVOTRO_Tools.GetIntValue(dr["OA_TransactionsIDLink"].ToString()) == _ID)
        {
          Modified = true;
          dr.Delete();
        }
      }

      DataTable_.AcceptChanges();

      return Modified;
    }

    /// <summary>
    /// These getters return the live tables, not copies, so a caller's edits to RelatedTransactions
    /// are what SetProperties reads.
    /// </summary>
    public DataTable GetDataTableTransactionLinks()
    {
      return DataTable_;
    }
    public DataTable GetDataTableRelatedTransactions()
    {
      return RelatedTransactions;
    }
    public DataTable GetDataTableDependingTransactions()
    {
      return DependOnTransaction;
    }
  }
}

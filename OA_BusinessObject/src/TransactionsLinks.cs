/*
 * Builds a tree-shaped list of transactions in a date range, with each transaction's linked
 * transactions placed beneath it. ListFillData sizes the work arrays, and ListRefresh reads the
 * top-level rows and their link pairs, numbers the rows from 1, then calls AddUnions once per
 * level. Each AddUnions pass fetches the targets of the current links and appends copies of them
 * under every matching parent. It then swaps in the targets' own links for the next pass. MaxID is
 * threaded through by ref so every row gets a distinct ID.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Reflection;
using GalmeBex;

namespace OA_BusinessObject
{
  [System.Runtime.InteropServices.ComVisible(true)]
  public class TransactionsLinks
  {
    private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
    private int SELECT_TOP_RecordsCount;
    private DataTable DataTable_ = new DataTable();
    public string ViewName = "ViewOA_TransactionsLinks";
    public string TableName = "OA_Transactions";
    public string IDFieldName = "OA_TransactionsID";
    /// <summary>
    /// Link pairs (source, target) for the rows added in the latest pass; AddUnions replaces it
    /// after each level.
    /// </summary>
    private DataTable LinkIDs = new DataTable();
    private DataBase ActiveDatabase;
    /// <summary>
    /// The view's SQL text, reused for every query so the view is always read as a derived table.
    /// </summary>
    private string ViewDescr = "";
    private string WhereStr = "";
    private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
    private DataTable[] WorkingDataTableForList;
    private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForListChild;
    private DataTable[] WorkingDataTableForListChild;
    /// <summary>
    /// Passed by ref to every ReadDataFromDatabase call, so all reads share these adapters.
    /// </summary>
    private SqlDataAdapter DBSqlDataAdapter;
    private SqlCeDataAdapter DBCeSqlCeDataAdapter;

    /// <summary>
    /// Obtain the data table directly. Use DPCC as filter and dont link parent/child
    /// </summary>
    /// <param name="pActiveDataBase"></param>
    /// <param name="pDPCC"></param>
    /// <param name="SELECT_TOP_RecordsCount"></param>
    /// <param name="Filter_String"></param>
    /// <returns></returns>
    public DataTable GetDataTable(DataBase pActiveDataBase, DPCC pDPCC, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", int MaxLevel = 10)
    {
      // A new table is returned even when filling fails, because the bool result of ListFillData
      // is discarded.
      DataTable RPFDataTable = new DataTable();
      ListFillData(pActiveDataBase, ref RPFDataTable, pDPCC.Structure, SELECT_TOP_RecordsCount, Filter_String, MaxLevel);
      return RPFDataTable;
    }

    /// <summary>
    /// Fill ListDataTable with Data  from DataBase
    /// </summary>
    /// <param name="pActiveDataBase"></param>
    /// <param name="ListDataTable"></param>
    /// <param name="pDPCCstruct"></param>
    /// <param name="pSELECT_TOP_RecordsCount"></param>
    /// <param name="Filter_String">Filter for Where condition</param>
    /// <returns></returns>
    public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, DPCCstruct pDPCCstruct, int pSELECT_TOP_RecordsCount = 0, string Filter_String = "", int MaxLevel = 10)
    {
      ActiveDatabase = pActiveDataBase;
      SELECT_TOP_RecordsCount = pSELECT_TOP_RecordsCount;

      // Each array has two entries: index 0 for the list rows and index 1 for their link pairs.
      MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
      WorkingDataTableForList = new DataTable[2];

      MySaveDataToDatabaseForListChild = new DORVOTRO_Tools.SaveDataToDatabasestruct[2];
      WorkingDataTableForListChild = new DataTable[2];

      return ListRefresh(ref ListDataTable, Filter_String, pDPCCstruct, MaxLevel);
    }

    /// <summary>
    /// Create Where condition and fill data from database
    /// </summary>
    /// <param name="ListDataTable"></param>
    /// <param name="Filter_String"></param>
    /// <returns></returns>
    public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, DPCCstruct pDPCCstruct, int MaxLevel = 10)
    {
      ViewDescr = MyDORVOTRO_Tools.GetViewDescription(ViewName, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout);
      WhereStr = ConstrucesEntriesSELECT(pDPCCstruct, Filter_String);

      // The derived table is aliased with the view name so the qualified column names in WhereStr
      // resolve.
      MySaveDataToDatabaseForList[0].SQL_SELECT_String = "SELECT * FROM (" + ViewDescr + ") AS " + ViewName;

      if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
      {
        // 1=2 matches no row, so an unreadable table gives an empty list with its columns intact.
        MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
      }
      else
      {
        // The permission-adjusted filter is also used in the link query below, so links are read
        // only for rows the list query can return.
        WhereStr = ActiveDatabase.GetViewPermission(ViewName, WhereStr, -1);
        MySaveDataToDatabaseForList[0].SQL_SELECT_String += WhereStr;
      }

      MySaveDataToDatabaseForList[1].SQL_SELECT_String = "SELECT [OA_TransactionsID],[OA_TransactionsIDLink] FROM [OA_TransactionLinks] WHERE [OA_TransactionsID] IN " +
        "(SELECT [OA_TransactionsID] FROM (" + ViewDescr + ") AS [ViewOA_TransactionsLinks] " + WhereStr + ")";

      if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter,
          ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
      {
        ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
        // After a failed read, it tries again with a filter that matches nothing, to get an empty
        // table with the right columns. Any exception from taking that result is ignored.
        MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
        MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter,
            ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

        try
        {
          ListDataTable = (DataTable)WorkingDataTableForList[0];
        }
        catch (Exception) { }

        return (false);
      }
      ListDataTable = (DataTable)WorkingDataTableForList[0];
      LinkIDs = WorkingDataTableForList[1];


      // Top-level rows get IDs 1 to n, so MaxID is n+1 when the first child is added.
      int MaxID = 1;
      fillIDs(ref ListDataTable, ref MaxID);
      // Runs at most MaxLevel passes and stops early once a pass finds no links or its read fails.
      // A MaxLevel of zero or less adds no children.
      for (int i = MaxLevel; i > 0; i--)
      {
        if (!AddUnions(ref ListDataTable, ref LinkIDs, ref MaxID))
          break;
      }
      return true;
    }

    /// <summary>
    /// Refreshes the single record ID_Values in ListDataTable, using the caller's view name and
    /// database and this class's IDFieldName.
    /// </summary>
    public void ListSynchronizeOneRecord(DataBase ActiveDatabase, DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
    {
      MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
    }

    /// <summary>
    /// Construct Entries SELECT String
    /// </summary>
    /// <remarks> SELECT String for SELECT * FROM "+ViewName+"
    /// </remarks>
    ///
    private string ConstrucesEntriesSELECT(DPCCstruct pDPCCstruct, string Filter_String)
    {
      string WhereStr = "";

      // The date range is half-open: start date included, end date excluded.
      WhereStr = " WHERE [ViewOA_TransactionsLinks].[Transaction date]>=" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonStartDate, ActiveDatabase.isDBCompactEdition) + " AND [ViewOA_TransactionsLinks].[Transaction date]<" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonEndDate, ActiveDatabase.isDBCompactEdition);

      if (Filter_String.Trim() != "")
      {
        // The prefix check ignores case, and six characters are removed. For example, "where
        // Amount>0" becomes " AND Amount>0".
        if (Filter_String.ToUpper().StartsWith("WHERE "))
        {
          WhereStr = WhereStr + " AND " + Filter_String.Substring(6);
        }
        else
        {
          WhereStr = WhereStr + " AND " + Filter_String;
        }
      }
      return WhereStr;
    }

    /// <summary>
    /// Fill ID fiel with Int sequence
    /// </summary>
    /// <param name="ListDataTable"></param>
    /// <param name="MaxID"></param>
    private void fillIDs(ref DataTable ListDataTable, ref int MaxID)
    {
      // Numbers rows in table order, leaving MaxID one past the last ID used.
      foreach (DataRow drLine in ListDataTable.Rows)
      {
        drLine["ID"] = MaxID++;
      }
    }

    /// <summary>
    /// Add childs to Transactions
    /// </summary>
    /// <param name="ListDataTable"></param>
    /// <param name="LinkDT"></param>
    /// <param name="MaxID"></param>
    /// <returns></returns>
    private bool AddUnions(ref DataTable ListDataTable, ref DataTable LinkDT, ref int MaxID)
    {
      // Returning false ends the level loop in ListRefresh.
      if (LinkDT.Rows.Count == 0) return false;

      string linkedTrans = "";
      //add child
      foreach (DataRow drLine in LinkDT.Rows)
      {
        // Link targets are joined into an IN list; links (5,9) and (5,12) give "9,12".
        linkedTrans += (linkedTrans == "" ? "" : ",") + MyDORVOTRO_Tools.GetIntValue(drLine["OA_TransactionsIDLink"].ToString());
      }
      string ChildWhere = MyDORVOTRO_Tools.GlueWHERE(ActiveDatabase.GetViewPermission(ViewName, "[ViewOA_TransactionsLinks].[OA_TransactionsID] IN (" + linkedTrans + ")", -1));
      MySaveDataToDatabaseForListChild[0].SQL_SELECT_String = "SELECT * FROM (" + ViewDescr + ") AS [ViewOA_TransactionsLinks] " +
         ChildWhere;

      // Reads the links of the fetched children, which become the next level's LinkDT.
      MySaveDataToDatabaseForListChild[1].SQL_SELECT_String = "SELECT [OA_TransactionsID],[OA_TransactionsIDLink] FROM [OA_TransactionLinks] WHERE [OA_TransactionsID] IN " +
        "(SELECT [OA_TransactionsID] FROM (" + ViewDescr + ") AS [ViewOA_TransactionsLinks] " + ChildWhere + ")";


      if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForListChild, WorkingDataTableForListChild, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter,
          ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
      {
        // A failed read also ends the expansion; rows added in earlier passes remain.
        return false;
      }

      DataTable dt = (DataTable)WorkingDataTableForListChild[0];
      // A source transaction can appear several times in the tree. If transaction 5 has rows with
      // IDs 1 and 7, its link to 9 adds two copies of 9, with ParentID 1 and 7 and Level one above
      // each parent.
      foreach (DataRow dr in LinkDT.Rows)
      {
        int Index = MyDORVOTRO_Tools.FindInDataTable(dt, "OA_TransactionsID", dr["OA_TransactionsIDLink"].ToString(), 0, false);
        if (Index != -1)
        {
          DataRow drMain = dt.Rows[Index];

          DataRow[] parDR = ListDataTable.Select("[OA_TransactionsID]=" + dr["OA_TransactionsID"].ToString());
          for (int j = 0; j < parDR.Length; j++)
          {
            int ParentID = MyDORVOTRO_Tools.GetIntValue(parDR[j]["ID"].ToString());
            int LVL = MyDORVOTRO_Tools.GetIntValue(parDR[j]["Level"].ToString()) + 1;

            // drMain is changed before each ImportRow, so every imported copy keeps its own Level,
            // ParentID and ID.
            drMain["Level"] = LVL;
            drMain["ParentID"] = ParentID;
            drMain["ID"] = MaxID++;
            ListDataTable.ImportRow(drMain);
          }
        }
      }
      // Because LinkDT is passed by ref, this also replaces ListRefresh's LinkIDs for the next
      // pass.
      LinkDT = WorkingDataTableForListChild[1];
      return true;
    }

  }
}

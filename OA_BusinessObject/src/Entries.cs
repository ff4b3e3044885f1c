/*
 * Reads accounting entry rows from the ViewOA_Entries view into a DataTable, narrowed by a period,
 * currencies, cost centres, cost units and a caller filter. GetDataTable calls ListFillData, which
 * stores the database and row limit in fields and builds a one-slot read descriptor. It then calls
 * ListRefresh, which builds the WHERE text, applies view permissions and reads through the
 * DORVOTRO_Tools helper. ListRefresh relies on that stored state, so ListFillData must run first.
 * After that, ListRefresh can be called again on its own to requery with a new sort or filter.
 */
using System;
using System.Linq;
using System.Text;

using GalmeBex;

using System.Data.SqlServerCe;
using System.Data.SqlClient;
using System.Data;
using System.IO;


using System.Runtime.InteropServices;

namespace OA_BusinessObject
{
    [ComVisible(true)]
    public class Entries
    {
        #region Variables
        
        /// <summary>
        /// Rows are read from ViewName. TableName is used only in the readability check, and
        /// IDFieldName is the key column for reads and single-row syncs.
        /// </summary>
        public string ViewName = "ViewOA_Entries";
        public string TableName = "OA_Entries";
        public string IDFieldName = "OA_EntriesID";

        #region Variables of WorkingDataTable
                
        /// <summary>
        /// Set by ListFillData and read by ListRefresh and both query builders.
        /// </summary>
        DataBase ActiveDatabase;
        bool IsExternalDBTransaction;
            
        /// <summary>
        /// The read helper takes parallel arrays of descriptors and result tables, so slot 0 here
        /// pairs with slot 0 of WorkingDataTableForList.
        /// </summary>
        GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        DataTable[] WorkingDataTableForList;

        /// <summary>
        /// Passed by ref so the read helper can create or keep these adapters between refreshes.
        /// </summary>
        SqlDataAdapter DBSqlDataAdapter;
        SqlCeDataAdapter DBCeSqlCeDataAdapter;

        /// <summary>
        /// Stored by ListFillData so that later ListRefresh calls reuse the same row limit.
        /// </summary>
        int SELECT_TOP_RecordsCount;

        #endregion Variables of WorkingDataTable

        /// <summary>
        /// Besides running queries, this instance holds ErrorNumber, ErrorDescription and
        /// ErrorCommand from its last call, which the error logging below reads.
        /// </summary>
        GalmeBex.DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();     
        #endregion Variables 

        /// <summary>
        /// Returns the table even when the fill fails, because the Boolean from ListFillData is
        /// dropped; failures show only as errors added to pActiveDataBase.
        /// </summary>
        public DataTable GetDataTable
        (
            DataBase pActiveDataBase,
            DPCC pDPCC,
            Int32 SELECT_TOP_RecordsCount = 0,
            String Filter_String = "",
            String SORT_String = "",
            Boolean ReadStartBalanceRecords = false
        )
        {
            DataTable ListDataTable = new DataTable();

            ListFillData
            (
                pActiveDataBase,
                ref ListDataTable,
                
                pDPCC.Structure,

                SELECT_TOP_RecordsCount,
                Filter_String,
                SORT_String,
                ReadStartBalanceRecords
            );
  
            return ListDataTable;
        }

        public Boolean ListFillData
        (
             DataBase pActiveDataBase,
             ref DataTable ListDataTable,

             GalmeBex.DPCCstruct pDPCCstruct,
            
             Int32 pSELECT_TOP_RecordsCount = 0,
             String Filter_String = "",
             String SORT_String = "",
             Boolean ReadStartBalanceRecords = false
        )
        {
            // These fields are overwritten on each fill and stay in use for any later ListRefresh
            // call.
            ActiveDatabase = pActiveDataBase;
            
            SELECT_TOP_RecordsCount = pSELECT_TOP_RecordsCount;
            
            // Both arrays are recreated, so each fill starts with an empty result slot.
            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];

            MySaveDataToDatabaseForList[0].TableName = this.ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = this.IDFieldName;
            MySaveDataToDatabaseForList[0].ORDERBY_String = "";
            // ListRefresh replaces this WHERE text in every branch before it reads.
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SQL_SELECT_String = "";
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            return ListRefresh
            (
                ref ListDataTable,
                 Filter_String,
                 SORT_String,

                 pDPCCstruct,
                 
                 ReadStartBalanceRecords
            );
        }

        public Boolean ListRefresh(
            ref DataTable ListDataTable,
            String Filter_String,
            String SORT_String,

            GalmeBex.DPCCstruct pDPCCstruct,

            Boolean ReadStartBalanceRecords = false
            )
        {
            // The sort is set before any branch, so it also applies when the WHERE becomes the
            // no-rows condition.
            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;

            // Without read rights the query still runs, but with 1=2, which matches no rows.
            if (!ActiveDatabase.IsTableReadable(this.TableName,this.ViewName))
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            else
            {
                Tools pTools = new Tools();
                // The start-date check runs only when a period is shown. If it fails, an error is
                // logged and the read returns no rows.
                if (pDPCCstruct.ShowDiapazon && !pTools.CheckStartDate(ActiveDatabase, pDPCCstruct.DiapazonStartDate))
                {
                    ActiveDatabase.ErrorAdd(51123, "",
                    "<T>Period start date</T> <d>" + pDPCCstruct.DiapazonStartDate + "</d>\n<T>Start date</T> <d>" + pTools.GetStartDate(ActiveDatabase) + "</d>",
                    MyDORVOTRO_Tools.ErrorCommand,
                    ErrorTypeENUM.ErrorType_Error,
                    System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                    this.GetType().Name,
                    "ListRefresh",
                    "DORVOTRO_Accounting",
                    0);

                    MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                }
                else  // если проверка даты пройдена
                {
                    // The caller filter is merged into the period filter first, and the combined
                    // text is then handed to GetViewPermission, whose result replaces it.
                    MySaveDataToDatabaseForList[0].WHERE_String = ConstrucesEntriesWHERE(pDPCCstruct, SELECT_TOP_RecordsCount, ReadStartBalanceRecords, Filter_String);

                    MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(this.ViewName, MySaveDataToDatabaseForList[0].WHERE_String, -1);
                }
            }

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase
                (
                    -1,
                    MySaveDataToDatabaseForList,
                    WorkingDataTableForList,
                    ActiveDatabase.DBCeConnection,
                    ref DBCeSqlCeDataAdapter,
                    ActiveDatabase.oCeTrans,
                    ActiveDatabase.DBConnection,
                    ref DBSqlDataAdapter,
                    ActiveDatabase.oTrans,
                    ActiveDatabase.CommandTimeout
                ))
            {
                // The helper's own error number, description and command are logged under
                // ListRefresh.
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
            ErrorTypeENUM.ErrorType_Error,
            System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location),
            this.GetType().Name,
            "ListRefresh",
            "DORVOTRO_Accounting",
            0);

                // After a failed read, the query is run again with a no-rows condition and no
                // sort. The result of this second read is not checked.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";

                MyDORVOTRO_Tools.ReadDataFromDatabase
                (
                    -1,
                    MySaveDataToDatabaseForList,
                    WorkingDataTableForList,
                    ActiveDatabase.DBCeConnection,
                    ref DBCeSqlCeDataAdapter,
                    null,
                    ActiveDatabase.DBConnection,
                    ref DBSqlDataAdapter,
                    ActiveDatabase.oTrans,
                    ActiveDatabase.CommandTimeout
                );

                try
                {
                    // The caller receives whatever table the second read left in slot 0, together
                    // with false.
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch
                {
                }
                return false;
            }


            ListDataTable = WorkingDataTableForList[0];

            return true;
        }

        /// <summary>
        /// Refreshes one row of an already loaded list. The key column passed on is this class's
        /// IDFieldName, and the database used is the ActiveDatabase parameter, not the field.
        /// </summary>
        public void ListSynchronizeOneRecord(
            DataBase ActiveDatabase,
            DataTable ListDataTable, 
            String ViewName,
            String ID_FieldName,
            Int32 ID_Values
            )
        {
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(
            ListDataTable, ViewName, this.IDFieldName, ID_Values, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }

        /// <summary>
        /// Keeps only digits, commas, minus signs and spaces, and treats null as empty. For
        /// example, "1, 2;x3" becomes "1, 23" because ';' and 'x' are dropped.
        /// </summary>
        private String SafeIDList(String IDs)
        {
            StringBuilder Result = new StringBuilder();
            foreach (Char IDChar in IDs ?? "")
            {
                if ((IDChar >= '0' && IDChar <= '9') || IDChar == ',' || IDChar == '-' || IDChar == ' ')
                    Result.Append(IDChar);
            }
            return Result.ToString();
        }

        /// <summary>
        /// Builds a SELECT by rewriting the view's own definition text. The join is turned into an
        /// INNER JOIN against transactions filtered by period and IDs, so the filters live in the
        /// ON clause rather than in a WHERE.
        /// </summary>
        private String ConstrucesEntriesSELECT(
            GalmeBex.DPCCstruct pDPCCstruct,
            Int32 SELECT_TOP_RecordsCount = 0,
            Boolean ReadStartBalanceRecords = false
        )
        {
            String SELECTstring = "";
            SELECTstring = MyDORVOTRO_Tools.GetViewDescription(ViewName, SELECT_TOP_RecordsCount, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout);

            // вторая замена для правильного соединения
            SELECTstring = SELECTstring.Replace("[OA_Transactions] AS [OA_Transactions1]", "[OA_EntriesTMP]");
            // The placeholder from the previous replace keeps this RIGHT JOIN rewrite from
            // matching the renamed alias. Together the three replaces swap the places of
            // OA_Entries and the aliased OA_Transactions in the join.
            SELECTstring = SELECTstring.Replace("RIGHT JOIN [OA_Entries]", " INNER JOIN [OA_Transactions] AS [OA_Transactions1]");
            SELECTstring = SELECTstring.Replace("[OA_EntriesTMP]", "[OA_Entries]");
            // The period is half-open: the start date is included and the end date is excluded.
            // The currency filter is skipped when the currency IDs are "", "0" or "-1".
            SELECTstring = SELECTstring.Replace("ON [OA_Transactions1].[OA_TransactionsID]=[OA_Entries].[OA_TransactionsID]",

            " ON  [OA_Transactions1].[TransactionDate]<" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonEndDate, ActiveDatabase.isDBCompactEdition) +
            " AND [OA_Transactions1].[TransactionDate]>=" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonStartDate, ActiveDatabase.isDBCompactEdition) +
            " AND [OA_Transactions1].[OA_TransactionsID] = [OA_Entries].[OA_TransactionsID]  "+

            (ReadStartBalanceRecords ? "" : " AND [OA_Transactions1].[IsStartBalance]=0") +

            ((MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs) != "") && (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs) != "0") && (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs) != "-1") ? " AND [OA_Entries].[OA_CurrenciesID] IN (" + SafeIDList(MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs)) + ")" : "") +

            ((MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostCentreIDs) != "") ? "AND [OA_Entries].[OA_CostCentreID] IN (" + SafeIDList(MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostCentreIDs)) + ")" : "") +

            ((MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostUnitIDs) != "") ? " AND [OA_Entries].[OA_CostUnitID] IN (" + SafeIDList(MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostUnitIDs)) + ")" : "")
            );

            return SELECTstring;
        }
        /// <summary>
        /// When no period is shown, the caller's WHERE is returned as is. Otherwise the result
        /// starts with the WHERE keyword and adds the period, start-balance, currency, cost-centre
        /// and cost-unit conditions. The caller's text is then appended in parentheses.
        /// </summary>
        private String ConstrucesEntriesWHERE(
            GalmeBex.DPCCstruct pDPCCstruct,
            Int32 SELECT_TOP_RecordsCount = 0,
            Boolean ReadStartBalanceRecords = false,
            String CurretWHERE = ""
        )
        {
            String WHEREstring = "";
            if (pDPCCstruct.ShowDiapazon)
            {
                // Currency IDs are ignored under a single-currency license, as well as for "", "0"
                // and "-1". ID lists pass through SafeIDList before they are spliced into the IN
                // clauses.
                WHEREstring = "WHERE [ViewOA_Entries].[Transaction date]>=" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonStartDate, ActiveDatabase.isDBCompactEdition) +
                " AND [ViewOA_Entries].[Transaction date]<" + MyDORVOTRO_Tools.SQLDateTime(pDPCCstruct.DiapazonEndDate, ActiveDatabase.isDBCompactEdition) +
                (ReadStartBalanceRecords ? "" : " AND [ViewOA_Entries].[Is start balance]=0") + 

                ((ActiveDatabase.LicenseType!=LicenseCurrencyTypeENUM.LicenseTypeENUM_SingleCurrency)&&(MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs) != "") && (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs) != "0") && (MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs) != "-1") ? " AND [ViewOA_Entries].[OA_CurrenciesID] IN (" + SafeIDList(MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs)) + ")" : "") +

                ((MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostCentreIDs) != "") ? "AND [ViewOA_Entries].[OA_CostCentreID] IN (" + SafeIDList(MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostCentreIDs)) + ")" : "") +

                ((MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostUnitIDs) != "") ? " AND [ViewOA_Entries].[OA_CostUnitID] IN (" + SafeIDList(MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostUnitIDs)) + ")" : "");

                if (CurretWHERE.Trim() != "")
                {
                    Boolean AddMINUS = false;
                    // A leading "WHERE " is matched case-insensitively and removed. For example,
                    // "where a=1" and "a=1" both become " AND (a=1)".
                    if ((CurretWHERE.Trim().Length > 6) && (CurretWHERE.Trim().Substring(0, 6).ToUpper() == "WHERE "))
                    {
                        AddMINUS = true;
                    }
                    if (AddMINUS)
                    {
                        WHEREstring += " AND (" + CurretWHERE.Trim().Substring(6) + ")";
                    }
                    else
                    {
                        WHEREstring += " AND (" + CurretWHERE.Trim() + ")";
                    }
                }

            }
            else
            {
                // Returned unchanged, which may be an empty string.
                WHEREstring = CurretWHERE;
            }

            return WHEREstring;
        }

    }
}

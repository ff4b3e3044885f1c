/*
 * Builds, for one transaction, a per-item report of its invoice lines that includes the related
 * expenses, the quantities and amounts already written off, and the remaining balances.
 * ListFillData allocates four query slots, and ListRefresh fills them. Slot 0 reads the
 * transaction's header, and slots 1 to 3 read the invoice entries, the summed expenses for each
 * entry and the summed write-offs for each entry. The header values are copied into read-only
 * properties. FillInvoice then merges the three result tables row by row into the caller's table,
 * whose columns come from ConstructInvoiceTable.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using System.Data.SqlClient;

namespace OA_BusinessObject
{
    [ComVisible(true)]
    public class InvoiceItemsAndExpenses
    {
        /// <summary>
        /// After a failed read, its error fields are copied into the database's error log.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools MyDORVOTRO_Tools = new GalmeBex.DORVOTRO_Tools();

        public string ViewName = "ViewOA_Entries";
        public string TableName = "OA_Entries";
        public string IDFieldName = "OA_EntriesID";

        private DataBase ActiveDatabase;

        /// <summary>
        /// The four query descriptions and their result tables are kept between calls; ListRefresh
        /// depends on ListFillData having allocated them.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private System.Data.DataTable[] WorkingDataTableForList;

        /// <summary>
        /// Declared for the shared transaction pattern, although this class only reads.
        /// </summary>
        private bool IsExternalDBTransaction;

        private int _OA_TransactionTypesID;  //Tipus dokumentuma
        private int _OA_CostCentreID;  //Ktg. kp.
        private string _DocumentNumber;  //Bizonylatszm

        private string _CostCentreName;  //Ktg.kp.megnevezse
        private string _TransactionType;  //Bizonylattpus
        private DateTime _TransactionDate;  //Bizonylatkelte
        private string _SellerCode;  //Eladknak a kdja
        private string _Seller;  //Eladnak a megnevezse

        private System.Data.SqlClient.SqlDataAdapter DBSqlDataAdapter;
        private System.Data.SqlServerCe.SqlCeDataAdapter DBCeSqlCeDataAdapter;

        /// <summary>
        /// The header properties below are read-only; ListRefresh resets them and then fills them
        /// from the transaction's header row.
        /// </summary>
        public int OA_CostCentreID { get { return _OA_CostCentreID; } }
        public string CostCentreName { get { return _CostCentreName; } }

        public DateTime TransactionDate { get { return _TransactionDate; } }
        public string DocumentNumber { get { return _DocumentNumber; } }

        public int OA_TransactionTypesID { get { return _OA_TransactionTypesID; } }


        public string TransactionType { get { return _TransactionType; } }

        public string SellerCode { get { return _SellerCode; } }

        public string Seller { get { return _Seller; } }

        /// <summary>
        /// Returns a new table built for the given transaction; it is empty if the transaction has
        /// no header row or the read fails.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, int OA_TransactionsID)
        {
            DataTable DataTable_ = new DataTable(); // DataTable_ a feldolgozott rekordok

            ListFillData(pActiveDataBase, ref DataTable_, OA_TransactionsID);

            return DataTable_;
        }
        public bool ListFillData(DataBase pActiveDatabase, ref DataTable ListDataTable, int OA_TransactionsID)
        {
            ActiveDatabase = pActiveDatabase;

            // Four slots: the header, the invoice lines, the expenses and the write-offs, in the
            // order ListRefresh and FillInvoice expect.
            MySaveDataToDatabaseForList = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[4];
            WorkingDataTableForList = new DataTable[4];


            return ListRefresh(ref ListDataTable, OA_TransactionsID);

        }
        public bool ListRefresh(ref DataTable ListDataTable, int OA_TransactionsID)
        {

            // The table is built or emptied before the read, so on any early return the caller
            // gets an empty table with the report's columns.
            ConstructInvoiceTable(ref ListDataTable);

            // The header query carries its transaction filter in WHERE_String, while the other
            // three queries have their filter built into the SELECT text.
            MySaveDataToDatabaseForList[0].SQL_SELECT_String = ConstrucesEntriesSELECTForTransaction();
            MySaveDataToDatabaseForList[0].WHERE_String = "WHERE [OA_TransactionsID] =" + OA_TransactionsID;

            MySaveDataToDatabaseForList[1].SQL_SELECT_String = ConstrucesEntriesSELECTForInvoice(OA_TransactionsID);
            MySaveDataToDatabaseForList[2].SQL_SELECT_String = ConstrucesEntriesSELECTForExpenses(OA_TransactionsID);
            MySaveDataToDatabaseForList[3].SQL_SELECT_String = ConstrucesEntriesSELECTForWriteOff(OA_TransactionsID);

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection,
                                                    ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection,
                                                    ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand,
                                        ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh",
                                         "DORVOTRO_Accounting", 0);
                // Logs the error, repeats the read with the header limited by 1=2, and returns
                // false without filling any rows.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";

                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection,
                                                    ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection,
                                                    ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

                return false;
            }

            // The header values are reset before each read, so values from a previous transaction
            // never remain; TransactionDate falls back to the current time.
            _CostCentreName = "";
            _OA_CostCentreID = 0;
            _OA_TransactionTypesID = 0;
            _TransactionType = "";
            _TransactionDate = DateTime.Now;
            _DocumentNumber = "";
            _SellerCode = "";
            _Seller = "";


            if (WorkingDataTableForList[0].Rows.Count != 0)   //transzakcihoz tartoz tomblados rekord
            {
                _CostCentreName = MyDORVOTRO_Tools.GetStringValue(WorkingDataTableForList[0].Rows[0]["CostCentre"].ToString());
                _OA_CostCentreID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTableForList[0].Rows[0]["OA_CostCentreID"].ToString());
                _OA_TransactionTypesID = MyDORVOTRO_Tools.GetIntValue(WorkingDataTableForList[0].Rows[0]["OA_TransactionTypesID"].ToString());
                _TransactionType = MyDORVOTRO_Tools.GetStringValue(WorkingDataTableForList[0].Rows[0]["TransactionType"].ToString());
                // The date is turned into text and then parsed back, so the parse depends on the
                // current culture's date format.
                _TransactionDate = MyDORVOTRO_Tools.GetDateTimeValue(DateTime.Parse(WorkingDataTableForList[0].Rows[0]["TransactionDate"].ToString()), true);
                _DocumentNumber = MyDORVOTRO_Tools.GetStringValue(WorkingDataTableForList[0].Rows[0]["DocumentNumber"].ToString());
                _SellerCode = MyDORVOTRO_Tools.GetStringValue(WorkingDataTableForList[0].Rows[0]["Seller code"].ToString());
                _Seller = MyDORVOTRO_Tools.GetStringValue(WorkingDataTableForList[0].Rows[0]["Seller"].ToString());
            }
            else
            {
                // A missing header row counts as success, leaving an empty list and the default
                // header values.
                return true;
            }

            // Only tables 1 to 3 are merged; the header table was used just for the properties.
            FillInvoice(ref ListDataTable, WorkingDataTableForList[1], WorkingDataTableForList[2], WorkingDataTableForList[3]);
            // Marks the generated rows as unchanged, so the table has no pending changes.
            ListDataTable.AcceptChanges();

            return true;
        }

        /// <summary>
        /// The first call adds the report's columns; later calls only remove the rows, so the
        /// columns stay the same between refreshes.
        /// </summary>
        private void ConstructInvoiceTable(ref DataTable ListDataTable)
        {
            if (ListDataTable.Columns.Count == 0)
            {
                ListDataTable.Columns.Add("Code", typeof(string));
                ListDataTable.Columns.Add("Item", typeof(string));
                ListDataTable.Columns.Add("Unit", typeof(string));

                ListDataTable.Columns.Add("Invoice amount", typeof(double));
                ListDataTable.Columns.Add("Invoice unit price", typeof(double));

                ListDataTable.Columns.Add("Expense", typeof(double));

                ListDataTable.Columns.Add("Actual amount", typeof(double));
                ListDataTable.Columns.Add("Actual unit price", typeof(double));

                ListDataTable.Columns.Add("Invoice quantity", typeof(double));  //asln Mennyisg
                ListDataTable.Columns.Add("WriteOff quantity", typeof(double));   //ERDSN LEKNYVELT !!
                ListDataTable.Columns.Add("WriteOff amount", typeof(double));   //ERDSN LEKNYVELT !!

                ListDataTable.Columns.Add("Balance (quantity)", typeof(double));
                ListDataTable.Columns.Add("Balance (amount)", typeof(double));
                ListDataTable.Columns.Add("Balance (unit price)", typeof(double));

                // The ID columns at the end link each report row back to its item, entry and
                // transaction.
                ListDataTable.Columns.Add("OA_ItemsID", typeof(int));
                ListDataTable.Columns.Add("OA_EntriesID", typeof(int));
                ListDataTable.Columns.Add("OA_TransactionsID", typeof(int));
            }
            else
            {
                ListDataTable.Clear();
            }
        }
        /// <summary>
        /// Produces one output row for each invoice row, matching expenses and write-offs by the
        /// invoice entry's ID. All amounts are read through GetDoubleValue with precision 8.
        /// </summary>
        private void FillInvoice(ref DataTable ListDataTable, DataTable InvoiceDatatable, DataTable ExpencesDatatable, DataTable WriteOffDatatable)
        {
            DataRow newRow;
            int Index;

            foreach (DataRow InvoiceDataRow in InvoiceDatatable.Rows)  //minden szmlatteltelre
            {
                newRow = ListDataTable.NewRow();

                newRow["Code"] = InvoiceDataRow["Code"];
                newRow["Item"] = InvoiceDataRow["Name"];
                newRow["Unit"] = InvoiceDataRow["Unit"];
                newRow["Invoice amount"] = InvoiceDataRow["Equivalent"];
                newRow["Invoice quantity"] = InvoiceDataRow["Stock"];

                // The unit price is the amount divided by the quantity, with a zero quantity
                // giving 0; for example, amount 1200 and quantity 10 give 120.
                if (MyDORVOTRO_Tools.GetDoubleValue(newRow["Invoice quantity"].ToString(), 8) != 0)
                {
                    newRow["Invoice unit price"] = MyDORVOTRO_Tools.GetDoubleValue(newRow["Invoice amount"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(newRow["Invoice quantity"].ToString(), 8);
                }
                else
                {
                    newRow["Invoice unit price"] = 0;
                }



                // Expenses are grouped by RelatedOA_EntriesID, so there is at most one matching
                // row; -1 means the entry has no expense, which is treated as 0.
                Index = MyDORVOTRO_Tools.FindInDataTable(ExpencesDatatable, "RelatedOA_EntriesID", InvoiceDataRow["OA_EntriesID"].ToString(), 0, false);//ktsgek megtallshoz index

                if (Index != -1) //van hozz tartoz ktseg
                {
                    newRow["Expense"] = MyDORVOTRO_Tools.GetDoubleValue(ExpencesDatatable.Rows[Index]["Equivalent"].ToString(), 8);
                }
                else
                {
                    newRow["Expense"] = 0;
                }

                // The actual cost adds the expense to the invoice amount; for example, 1200 + 300
                // = 1500, which gives an actual unit price of 150 for 10 units.
                newRow["Actual amount"] = MyDORVOTRO_Tools.GetDoubleValue(newRow["Expense"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(newRow["Invoice amount"].ToString(), 8);

                if (MyDORVOTRO_Tools.GetDoubleValue(newRow["Invoice quantity"].ToString(), 8) != 0)
                {
                    newRow["Actual unit price"] = MyDORVOTRO_Tools.GetDoubleValue(newRow["Actual amount"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(newRow["Invoice quantity"].ToString(), 8);
                }
                else
                {
                    newRow["Actual unit price"] = 0;
                }


                // Write-offs are found by InvoiceOA_EntriesID; -1 means nothing has been written
                // off yet, so both the quantity and the amount are 0.
                Index = MyDORVOTRO_Tools.FindInDataTable(WriteOffDatatable, "InvoiceOA_EntriesID", InvoiceDataRow["OA_EntriesID"].ToString(), 0, false); //leknyvels index

                if (Index != -1) //azblakra lekenyveltk
                {
                    newRow["WriteOff quantity"] = MyDORVOTRO_Tools.GetDoubleValue(WriteOffDatatable.Rows[Index]["Stock"].ToString(), 8);
                    newRow["WriteOff amount"] = MyDORVOTRO_Tools.GetDoubleValue(WriteOffDatatable.Rows[Index]["Equivalent"].ToString(), 8);
                }
                else
                {
                    newRow["WriteOff quantity"] = 0;
                    newRow["WriteOff amount"] = 0;
                }
                

                // The balance is the invoiced total minus the written-off total, rounded to 8
                // decimals; for example, 10 - 4 = 6 units and 1500 - 600 = 900.
                newRow["Balance (quantity)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(newRow["Invoice quantity"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(newRow["WriteOff quantity"].ToString(), 8), 8);
                newRow["Balance (amount)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(newRow["Actual amount"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(newRow["WriteOff amount"].ToString(), 8), 8);

                // The balance unit price is set only for a nonzero balance quantity (900 / 6 =
                // 150); otherwise the cell stays DBNull.
                if (MyDORVOTRO_Tools.GetDoubleValue(newRow["Balance (quantity)"].ToString(), 8) != 0)
                {
                    newRow["Balance (unit price)"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(newRow["Balance (amount)"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(newRow["Balance (quantity)"].ToString(), 8), 8);
                }


                newRow["OA_ItemsID"] = InvoiceDataRow["OA_ItemsID"];
                newRow["OA_EntriesID"] = InvoiceDataRow["OA_EntriesID"];
                newRow["OA_TransactionsID"] = InvoiceDataRow["OA_TransactionsID"];

                ListDataTable.Rows.Add(newRow);

            }
        }


        /// <summary>
        /// The RIGHT JOINs keep the transaction row even when its cost centre, type or seller is
        /// missing; those columns then come back empty.
        /// </summary>
        private string ConstrucesEntriesSELECTForTransaction()
        {
            return "SELECT [C].[OA_CostCentreID],[C].[Name] AS [CostCentre],[T].[TransactionDate],[T].[DocumentNumber],[T].[OA_TransactionTypesID],[TT].[Name] AS [TransactionType],[S].[Code] AS [Seller code],[S].[Name] AS [Seller] FROM [OA_DebitorCreditor] AS [S]  RIGHT JOIN ([OA_TransactionTypes] AS [TT] RIGHT JOIN ([OA_CostCentre] AS [C] RIGHT JOIN [OA_Transactions] AS [T] ON [C].[OA_CostCentreID]=[T].[OA_CostCentreID]) ON [TT].[OA_TransactionTypesID]=[T].[OA_TransactionTypesID])ON [S].[OA_DebitorCreditorID]=[T].[SellerID] ";

        }

        /// <summary>
        /// Starts from OA_Entries and joins out to accounts, items and stock units. It keeps only
        /// this transaction's entries with a positive stock that are linked to an item with a
        /// positive ID.
        /// </summary>
        private string ConstrucesEntriesSELECTForInvoice(int OA_TransactionsID)
        {
            return "SELECT [E].[OA_EntriesID],[E].[OA_TransactionsID],[E].[Equivalent],[E].[Stock],[I].[Code],[I].[Name],[I].[OA_ItemsID],[U].[Unit]  FROM [OA_StockUnits] AS [U] RIGHT JOIN ([OA_Items] AS [I] RIGHT JOIN ([OA_Accounts] AS [A] RIGHT JOIN [OA_Entries] AS [E]ON [A].[OA_AccountsID]=[E].[OA_AccountsID])ON [I].[OA_ItemsID]=[A].[OA_ItemsID])ON [U].[OA_StockUnitsID]=[I].[OA_StockUnitsID]WHERE [E].[Stock]>0 AND [I].[OA_ItemsID]>0 AND [E].[OA_TransactionsID] =" + OA_TransactionsID;
        }

        /// <summary>
        /// Sums the Equivalent of every entry whose RelatedOA_EntriesID points at one of this
        /// transaction's entries, giving one row for each related entry.
        /// </summary>
        private string ConstrucesEntriesSELECTForExpenses(int OA_TransactionsID)
        {
            return "SELECT SUM([Equivalent]) AS [Equivalent],[RelatedOA_EntriesID]  FROM [OA_Entries] WHERE [RelatedOA_EntriesID] IN (SELECT [OA_EntriesID] FROM [OA_Entries] WHERE [OA_TransactionsID]=" + OA_TransactionsID + ") GROUP BY [RelatedOA_EntriesID] ORDER BY [RelatedOA_EntriesID] ";
        }

        /// <summary>
        /// Sums the written-off stock and amount in OA_FIFOLIFO for each of this transaction's
        /// entries, giving one row for each InvoiceOA_EntriesID.
        /// </summary>
        private string ConstrucesEntriesSELECTForWriteOff(int OA_TransactionsID)
        {
            return "SELECT SUM([F].[Stock]) AS [Stock] ,SUM([F].[Equivalent]) AS [Equivalent],[InvoiceOA_EntriesID]  FROM [OA_FIFOLIFO] AS [F] WHERE [F].[InvoiceOA_EntriesID] IN (SELECT [OA_EntriesID] FROM [OA_Entries] WHERE [OA_TransactionsID]=" + OA_TransactionsID + ") GROUP BY [InvoiceOA_EntriesID] ";
        }

    }
}

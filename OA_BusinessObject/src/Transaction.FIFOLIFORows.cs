/*
 * Collects stock movements for one account, filtered by one cost centre or, when a group id is
 * positive, by a whole cost-centre group, and shapes them into in-memory DataTables of receipts
 * (invoices), amount-only expenses, reverse incomes and write-offs. Earlier transactions are read
 * through the SQL strings at the end, while the current transaction's entries come from
 * EntriesListView, limited to the rows before a given list index. The helpers then fold expenses
 * and reversals into receipt amounts, derive unit prices as amount divided by stock, and cost a
 * consumed quantity. SaveFIFOLIFO records each allocation in FIFOLIFODataTable and
 * RemoveSavedFIFOLIFO clears them by entry id or sequence number. Every step handles the two value
 * series (Amount and Amount2) in parallel, and most sums are rounded to 8 decimals.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.Linq;

namespace OA_BusinessObject
{
    public partial class Transaction
    {
        /// <summary>
        /// Copies the receipt's actual amounts into the Invoice fields and derives InvoiceUnitPrice
        /// as ActualAmount / Stock, e.g. 150 over a stock of 3 gives 50. Zero stock gives a price
        /// of 0. Unlike the cost sums, these quotients are not rounded.
        /// </summary>
        private void FillInvoiceAdditionalFields(ref DataRow InvoicesDR)
        {
            InvoicesDR["InvoiceAmount"] = InvoicesDR["ActualAmount"];
            // Guards the division, since a double divided by zero would store Infinity or NaN in
            // the row instead of a price.
            if (MyDORVOTRO_Tools.GetDoubleValue(InvoicesDR["Stock"].ToString()) != 0)
            {
                InvoicesDR["InvoiceUnitPrice"] = MyDORVOTRO_Tools.GetDoubleValue(InvoicesDR["ActualAmount"].ToString()) /
                 MyDORVOTRO_Tools.GetDoubleValue(InvoicesDR["Stock"].ToString());
            }
            else
                InvoicesDR["InvoiceUnitPrice"] = 0;

            InvoicesDR["InvoiceAmount2"] = InvoicesDR["ActualAmount2"];
            if (MyDORVOTRO_Tools.GetDoubleValue(InvoicesDR["Stock"].ToString()) != 0)
            {
                InvoicesDR["InvoiceUnitPrice2"] = MyDORVOTRO_Tools.GetDoubleValue(InvoicesDR["ActualAmount2"].ToString()) /
                 MyDORVOTRO_Tools.GetDoubleValue(InvoicesDR["Stock"].ToString());
            }
            else
                InvoicesDR["InvoiceUnitPrice2"] = 0;

            // FillCalculatedValues multiplies ActualUnitPrice, so this copy has to happen before
            // costs are calculated for this row.
            InvoicesDR["ActualUnitPrice"] = InvoicesDR["InvoiceUnitPrice"];
            InvoicesDR["ActualUnitPrice2"] = InvoicesDR["InvoiceUnitPrice2"];
        }

        /// <summary>
        /// Write-off twin of FillInvoiceAdditionalFields. It copies the actual amounts into the
        /// WriteOff fields, derives the unit prices with the same zero-stock rule, and makes them
        /// the ActualUnitPrice values used for costing.
        /// </summary>
        private void FillWriteOffAdditionalFields(ref DataRow InvoicesDR)
        {
            InvoicesDR["WriteOffAmount"] = InvoicesDR["ActualAmount"];
            if (MyDORVOTRO_Tools.GetDoubleValue(InvoicesDR["Stock"].ToString()) != 0)
            {
                InvoicesDR["WriteOffUnitPrice"] = MyDORVOTRO_Tools.GetDoubleValue(InvoicesDR["ActualAmount"].ToString()) /
                 MyDORVOTRO_Tools.GetDoubleValue(InvoicesDR["Stock"].ToString());
            }
            else
                InvoicesDR["WriteOffUnitPrice"] = 0;

            InvoicesDR["WriteOffAmount2"] = InvoicesDR["ActualAmount2"];
            if (MyDORVOTRO_Tools.GetDoubleValue(InvoicesDR["Stock"].ToString()) != 0)
            {
                InvoicesDR["WriteOffUnitPrice2"] = MyDORVOTRO_Tools.GetDoubleValue(InvoicesDR["ActualAmount2"].ToString()) /
                 MyDORVOTRO_Tools.GetDoubleValue(InvoicesDR["Stock"].ToString());
            }
            else
                InvoicesDR["WriteOffUnitPrice2"] = 0;

            InvoicesDR["ActualUnitPrice"] = InvoicesDR["WriteOffUnitPrice"];
            InvoicesDR["ActualUnitPrice2"] = InvoicesDR["WriteOffUnitPrice2"];
        }

        /// <summary>
        /// Costs a consumed quantity at the row's current ActualUnitPrice values, so those must
        /// already be filled. For example, a unit price of 50 and a quantity of 2 give a
        /// CalculatedCost of 100, rounded to 8 decimals.
        /// </summary>
        private void FillCalculatedValues(ref DataRow InvoicesDR, double Quantity)
        {
            //I copy here so as not to change (we’ll need actual values later)
            InvoicesDR["TransactionQuantity"] = Quantity;
            InvoicesDR["CalculatedCost"] = Math.Round(
                MyDORVOTRO_Tools.GetDoubleValue(InvoicesDR["ActualUnitPrice"].ToString()) * Quantity, 8);
            InvoicesDR["CalculatedCost2"] = Math.Round(
                MyDORVOTRO_Tools.GetDoubleValue(InvoicesDR["ActualUnitPrice2"].ToString()) * Quantity, 8);
        }

        //IndexInEntriesList in the GUI index in ListView and in the program(BO) an index in a table
        private void SaveFIFOLIFO(ref DataRow InvoicesDR, int OA_EntriesID, int IndexInEntriesList, double Quantity, double Equivalent, double Equivalent2)
        {
            // Turns the zero-based list index into the one-based SequenceNumber.
            // RemoveSavedFIFOLIFO applies the same +1 and the *FromCurrentTransaction methods
            // number rows as IndexOf + 1, so all three agree.
            IndexInEntriesList += 1;
            // Appends a blank row and fills it through the index of the last row.
            FIFOLIFODataTable.Rows.Add();
            int Index = FIFOLIFODataTable.Rows.Count - 1;

            FIFOLIFODataTable.Rows[Index]["SequenceNumber"] = IndexInEntriesList;
            // An entry without a positive id keeps a null OA_EntriesID and can then be found only
            // by its SequenceNumber.
            if (OA_EntriesID > 0)
                FIFOLIFODataTable.Rows[Index]["OA_EntriesID"] = OA_EntriesID;
            // Links the allocation to the receipt it drew from. Receipts built from the current
            // transaction carry OA_EntriesID 0, so for those the InvoiceSequenceNumber below
            // identifies the receipt.
            FIFOLIFODataTable.Rows[Index]["InvoiceOA_EntriesID"] = InvoicesDR["OA_EntriesID"];
            // The receipt table has this column only when a current-transaction method added it,
            // so it is copied only if present.
            if (InvoicesDR.Table.Columns.Contains("InvoiceSequenceNumber"))
                FIFOLIFODataTable.Rows[Index]["InvoiceSequenceNumber"] = InvoicesDR["InvoiceSequenceNumber"];
            FIFOLIFODataTable.Rows[Index]["Stock"] = Quantity;
            FIFOLIFODataTable.Rows[Index]["Equivalent"] = Equivalent;
            FIFOLIFODataTable.Rows[Index]["Equivalent2"] = Equivalent2;
        }

        /// <summary>
        /// Deletes every allocation belonging to one entry, matching either its database id or its
        /// one-based sequence number. A row that matches either condition is removed, which covers
        /// both saved and not-yet-saved entries.
        /// </summary>
        public void RemoveSavedFIFOLIFO(int OA_EntriesID, int IndexInEntriesList)
        {
            IndexInEntriesList += 1;
            DataRow[] DataRows = FIFOLIFODataTable.Select("OA_EntriesID='" + OA_EntriesID + "' OR SequenceNumber='" + IndexInEntriesList + "'");
            if (DataRows.Length > 0)
            {
                for (int i = 0; i < DataRows.Length; i++)
                    DataRows[i].Delete();
                // Commits the deletions so that rows marked Deleted no longer sit in the Rows
                // collection. Run only when something matched.
                FIFOLIFODataTable.AcceptChanges();
            }
        }

        /// <summary>
        /// Adds every related expense to one receipt row through ReflectExpences. A receipt from
        /// the database (id &gt; 0) is matched on RelatedOA_EntriesID. A current-transaction
        /// receipt is matched on RelatedSequenceNumber against its InvoiceSequenceNumber, which
        /// needs the column that FIFO_ExpensesFromCurrentTransaction adds to the expense table.
        /// </summary>
        private void GetExpenses(ref DataRow InvoicesDR, DataTable Expences, bool FillAdditionalFields)
        {
            //If InvoicesDR is from the database
            if (MyDORVOTRO_Tools.GetIntValue(InvoicesDR["OA_EntriesID"].ToString()) > 0)
            {
                DataRow[] Rows = Expences.Select("RelatedOA_EntriesID='" + InvoicesDR["OA_EntriesID"].ToString() + "'");
                if (Rows.Length > 0)
                {
                    for (int i = 0; i < Rows.Length; i++)
                        ReflectExpences(ref InvoicesDR, Rows[i], FillAdditionalFields);
                }
            }
            else
            {
                //If index exists
                if (MyDORVOTRO_Tools.GetIntValue(InvoicesDR["InvoiceSequenceNumber"].ToString()) <= Expences.Rows.Count)
                {
                    DataRow[] Rows = Expences.Select("RelatedSequenceNumber='" + InvoicesDR["InvoiceSequenceNumber"].ToString() + "'");
                    if (Rows.Length > 0)
                    {
                        for (int i = 0; i < Rows.Length; i++)
                            ReflectExpences(ref InvoicesDR, Rows[i], FillAdditionalFields);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one expense's Equivalent values to the receipt's actual amounts, so a negative
        /// equivalent lowers them. With FillAdditionalFields set it also recomputes the unit
        /// prices: amount 100 plus expense 20 over stock 4 gives 30. Without that flag the unit
        /// prices are left as they were.
        /// </summary>
        private void ReflectExpences(ref DataRow InvoicesDR, DataRow Ex, bool FillAdditionalFields)
        {
            InvoicesDR["ActualAmount"] = MyDORVOTRO_Tools.GetDoubleValue(InvoicesDR["ActualAmount"].ToString()) + MyDORVOTRO_Tools.GetDoubleValue(Ex["Equivalent"].ToString());
            InvoicesDR["ActualAmount2"] = MyDORVOTRO_Tools.GetDoubleValue(InvoicesDR["ActualAmount2"].ToString()) + MyDORVOTRO_Tools.GetDoubleValue(Ex["Equivalent2"].ToString());

            if (FillAdditionalFields)
            {
                if (MyDORVOTRO_Tools.GetDoubleValue(InvoicesDR["Stock"].ToString()) != 0)
                {
                    InvoicesDR["ActualUnitPrice"] = MyDORVOTRO_Tools.GetDoubleValue(InvoicesDR["ActualAmount"].ToString()) /
                        MyDORVOTRO_Tools.GetDoubleValue(InvoicesDR["Stock"].ToString());
                    InvoicesDR["ActualUnitPrice2"] = MyDORVOTRO_Tools.GetDoubleValue(InvoicesDR["ActualAmount2"].ToString()) /
                        MyDORVOTRO_Tools.GetDoubleValue(InvoicesDR["Stock"].ToString());
                }
                else
                {
                    InvoicesDR["ActualUnitPrice"] = 0;
                    InvoicesDR["ActualUnitPrice2"] = 0;
                }
            }
        }

        /// <summary>
        /// Merges reverse incomes into the receipt table. A reversal whose RelatedOA_EntriesID
        /// matches a receipt's OA_EntriesID is added into that receipt. For example, stock 10 /
        /// amount 100 plus a reversal of -4 / -40 leaves 6 / 60. A reversal with no matching
        /// receipt is appended as its own row, keeping its own id.
        /// </summary>
        private void GetReverseIncome(ref DataTable Invoices, DataTable ReverseIncomes, bool FillAdditionalFields)
        {
            // Nothing to merge, so the receipt table is left uncommitted as well.
            if (ReverseIncomes.Rows.Count == 0)
                return;

            for (int i = 0; i < ReverseIncomes.Rows.Count; i++)
            {
                int Index = MyDORVOTRO_Tools.FindInDataTable(Invoices, "OA_EntriesID", ReverseIncomes.Rows[i]["RelatedOA_EntriesID"].ToString(), 0);

                // No receipt with that id is in the table, so the reversal becomes a row of its
                // own.
                if (Index == -1)
                {
                    DataRow NewDataRow = Invoices.NewRow();

                    NewDataRow["TransactionDate"] = ReverseIncomes.Rows[i]["TransactionDate"];
                    NewDataRow["OA_TransactionsID"] = ReverseIncomes.Rows[i]["OA_TransactionsID"];
                    NewDataRow["OA_EntriesID"] = ReverseIncomes.Rows[i]["OA_EntriesID"];
                    NewDataRow["InvoiceQuantity"] = ReverseIncomes.Rows[i]["InvoiceQuantity"];
                    NewDataRow["Stock"] = ReverseIncomes.Rows[i]["Stock"];
                    NewDataRow["ActualAmount"] = ReverseIncomes.Rows[i]["ActualAmount"];
                    NewDataRow["ActualAmount2"] = ReverseIncomes.Rows[i]["ActualAmount2"];
                    NewDataRow["RelatedOA_EntriesID"] = ReverseIncomes.Rows[i]["RelatedOA_EntriesID"];
                    // DocumentNumber is copied only when the caller asked for the extra fields,
                    // which are the ones the SQL strings select in that mode.
                    if (FillAdditionalFields)
                        NewDataRow["DocumentNumber"] = ReverseIncomes.Rows[i]["DocumentNumber"];
                    Invoices.Rows.Add(NewDataRow);
                }
                else
                {
                    DataRow InvoicesDR = Invoices.Rows[Index];
                    // Quantities and amounts are summed and rounded to 8 decimals, so a negative
                    // reversal reduces the receipt in place.
                    InvoicesDR["ActualAmount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(InvoicesDR["ActualAmount"].ToString())
                         + MyDORVOTRO_Tools.GetDoubleValue(ReverseIncomes.Rows[i]["ActualAmount"].ToString()), 8);
                    InvoicesDR["ActualAmount2"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(InvoicesDR["ActualAmount2"].ToString())
                        + MyDORVOTRO_Tools.GetDoubleValue(ReverseIncomes.Rows[i]["ActualAmount2"].ToString()), 8);
                    InvoicesDR["Stock"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(InvoicesDR["Stock"].ToString())
                        + MyDORVOTRO_Tools.GetDoubleValue(ReverseIncomes.Rows[i]["Stock"].ToString()), 8);
                    InvoicesDR["InvoiceQuantity"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(InvoicesDR["InvoiceQuantity"].ToString())
                        + MyDORVOTRO_Tools.GetDoubleValue(ReverseIncomes.Rows[i]["InvoiceQuantity"].ToString()), 8);
                }
            }
            // Marks every added and changed row as unchanged.
            Invoices.AcceptChanges();
        }

        /// <summary>
        /// Adds the current transaction's receipts to the table. It looks only at entries before
        /// IndexInEntriesList and runs only when that index lies above 0 and below the list's row
        /// count. Debit-stock rows for the account and cost centre or group are added, reverse
        /// entries are skipped, and each receipt gets OA_EntriesID 0 plus a one-based
        /// InvoiceSequenceNumber.
        /// </summary>
        private void FIFO_InvoicesFromCurrentTransaction(ref DataTable Invoices, int OA_AccountsID, int OA_CostCentreID,
            int OA_CostCentreGroupID, int IndexInEntriesList, bool FillAdditionalFields)
        {
            if (IndexInEntriesList >= EntriesListView.Rows.Count || IndexInEntriesList <= 0)
                return;

            // Take keeps the first IndexInEntriesList rows in list order, so a row's position in
            // EntriesTemp equals its position in EntriesListView.
            DataTable EntriesTemp = EntriesListView.AsEnumerable().Take(IndexInEntriesList).CopyToDataTable();
            if (EntriesTemp.Rows.Count == 0)
                return;

            DataRow[] DR;
            string WhereClause = "[Debit stock]>0 AND [OA_AccountsID]=" + OA_AccountsID.ToString() + " AND ";
            // A positive group id takes precedence, and OA_CostCentreID is then ignored.
            if (OA_CostCentreGroupID > 0)
                DR = EntriesTemp.Select(WhereClause + " [OA_CostCentreGroupID]='" + OA_CostCentreGroupID + "'");
            else
                DR = EntriesTemp.Select(WhereClause + " [OA_CostCentreID]='" + OA_CostCentreID + "'");

            // Added on demand so that GetExpenses and SaveFIFOLIFO can refer to unsaved receipts
            // by sequence number.
            if (!Invoices.Columns.Contains("InvoiceSequenceNumber"))
                Invoices.Columns.Add("InvoiceSequenceNumber", typeof(int));

            foreach (DataRow Row in DR)
            {
                if (!MyDORVOTRO_Tools.GetBooleanValue(Row["Is reverse entry"].ToString()))
                {
                    Invoices.Rows.Add();
                    int Index = Invoices.Rows.Count - 1;
                    Invoices.Rows[Index]["TransactionDate"] = TransactionDate;
                    Invoices.Rows[Index]["OA_EntriesID"] = 0;
                    // One-based position in the entries list; the third entry, for example, gets
                    // 3. This matches the Related sequence number that expense entries carry.
                    Invoices.Rows[Index]["InvoiceSequenceNumber"] = Row.Table.Rows.IndexOf(Row) + 1;
                    Invoices.Rows[Index]["InvoiceQuantity"] = Row["Debit stock"];
                    Invoices.Rows[Index]["Stock"] = Row["Debit stock"];
                    Invoices.Rows[Index]["ActualAmount"] = Row["Debit equivalent"];
                    Invoices.Rows[Index]["ActualAmount2"] = Row["Debit equivalent2"];
                    if (FillAdditionalFields)
                        Invoices.Rows[Index]["DocumentNumber"] = _TransactionDocumentNumber;
                }
            }
        }

        /// <summary>
        /// Collects amount-only entries (no debit or credit stock) as expense rows with Equivalent
        /// = debit - credit, e.g. debit 0 and credit 15 give -15. The first pass searches all of
        /// EntriesListView for entries tied to a saved receipt id. The second adds the
        /// RelatedSequenceNumber column, which the table must not already have, and then takes only
        /// entries before the index that point to a receipt in this transaction.
        /// </summary>
        private void FIFO_ExpensesFromCurrentTransaction(ref DataTable Expences, int OA_AccountsID, int OA_CostCentreID,
            int OA_CostCentreGroupID, int IndexInEntriesList)
        {
            //ReverseIncomes
            DataRow[] DR;
            string WhereClause = "[Debit stock]=0 AND [Credit stock]=0 AND ([Related sequence number]=0 OR [Related sequence number] IS NULL) " +
                " AND [Related OA_EntriesID] IS NOT NULL AND [Related OA_EntriesID]>0 AND [OA_AccountsID]=" + OA_AccountsID.ToString() + " AND ";
            if (OA_CostCentreGroupID > 0)
                DR = EntriesListView.Select(WhereClause + " [OA_CostCentreGroupID]='" + OA_CostCentreGroupID + "'");
            else
                DR = EntriesListView.Select(WhereClause + " [OA_CostCentreID]='" + OA_CostCentreID + "'");

            // Writes RelatedOA_EntriesID, Equivalent and Equivalent2, so the passed-in table needs
            // those columns, as produced by the grouped expense query.
            foreach (DataRow Row in DR)
            {
                Expences.Rows.Add();
                int Index = Expences.Rows.Count - 1;
                Expences.Rows[Index]["RelatedOA_EntriesID"] = MyDORVOTRO_Tools.GetIntValue(Row["Related OA_EntriesID"].ToString());
                Expences.Rows[Index]["Equivalent"] = Math.Round(
                    MyDORVOTRO_Tools.GetDoubleValue(Row["Debit equivalent"].ToString()) -
                        MyDORVOTRO_Tools.GetDoubleValue(Row["Credit equivalent"].ToString()), 8);
                Expences.Rows[Index]["Equivalent2"] = Math.Round(
                    MyDORVOTRO_Tools.GetDoubleValue(Row["Debit equivalent2"].ToString()) -
                        MyDORVOTRO_Tools.GetDoubleValue(Row["Credit equivalent2"].ToString()), 8);

            }

            //Expences
            Expences.Columns.Add("RelatedSequenceNumber", typeof(int));
            // The column above is added before this early return, so GetExpenses can still filter
            // on it when no current-transaction expense exists.
            if (IndexInEntriesList >= EntriesListView.Rows.Count || IndexInEntriesList <= 0)
                return;

            DataTable EntriesTemp = EntriesListView.AsEnumerable().Take(IndexInEntriesList).CopyToDataTable();
            if (EntriesTemp.Rows.Count == 0)
                return;

            WhereClause = "[Debit stock]=0 AND [Credit stock]=0 AND [Related sequence number]>0 AND [OA_AccountsID]=" + OA_AccountsID.ToString() + " AND ";
            if (OA_CostCentreGroupID > 0)
                DR = EntriesTemp.Select(WhereClause + " [OA_CostCentreGroupID]='" + OA_CostCentreGroupID + "'");
            else
                DR = EntriesTemp.Select(WhereClause + " [OA_CostCentreID]='" + OA_CostCentreID + "'");

            foreach (DataRow Row in DR)
            {
                Expences.Rows.Add();
                int Index = Expences.Rows.Count - 1;
                // Date and document number exist only in the detailed expense layout, so they are
                // written only when those columns are present.
                if (Expences.Columns.Contains("TransactionDate"))
                    Expences.Rows[Index]["TransactionDate"] = TransactionDate;
                if (Expences.Columns.Contains("DocumentNumber"))
                    Expences.Rows[Index]["DocumentNumber"] = _TransactionDocumentNumber;
                Expences.Rows[Index]["RelatedSequenceNumber"] = MyDORVOTRO_Tools.GetIntValue(Row["Related sequence number"].ToString());
                Expences.Rows[Index]["Equivalent"] = Math.Round(
                    MyDORVOTRO_Tools.GetDoubleValue(Row["Debit equivalent"].ToString()) -
                        MyDORVOTRO_Tools.GetDoubleValue(Row["Credit equivalent"].ToString()), 8);
                Expences.Rows[Index]["Equivalent2"] = Math.Round(
                    MyDORVOTRO_Tools.GetDoubleValue(Row["Debit equivalent2"].ToString()) -
                        MyDORVOTRO_Tools.GetDoubleValue(Row["Credit equivalent2"].ToString()), 8);
            }
        }

        /// <summary>
        /// Applies the current transaction's earlier credit-stock entries to the write-off table.
        /// FIFO folds them into one running total, while the other methods add one row per credit
        /// with negated stock. For returns of goods it also fills document, quantity and amounts,
        /// negated.
        /// </summary>
        private void FIFO_WriteOfFromCurrentTransaction(ref DataTable WriteOf, int OA_AccountsID, int OA_CostCentreID,
            int OA_CostCentreGroupID, int IndexInEntriesList, AccountWriteOffMethodENUM Metod, bool GetInfoForReturnTheGoods = false)
        {
            if (IndexInEntriesList >= EntriesListView.Rows.Count || IndexInEntriesList <= 0)
                return;

            DataTable EntriesTemp = EntriesListView.AsEnumerable().Take(IndexInEntriesList).CopyToDataTable();
            if (EntriesTemp.Rows.Count == 0)
                return;

            DataRow[] DR;
            string WhereClause = "[Credit stock]>0 AND [OA_AccountsID]=" + OA_AccountsID.ToString() + " AND ";
            if (OA_CostCentreGroupID > 0)
                DR = EntriesTemp.Select(WhereClause + " [OA_CostCentreGroupID]='" + OA_CostCentreGroupID + "'");
            else
                DR = EntriesTemp.Select(WhereClause + " [OA_CostCentreID]='" + OA_CostCentreID + "'");

            if (Metod == AccountWriteOffMethodENUM.FIFO)
            {
                // The FIFO layout is the single SUM row of the write-off query. One is created
                // when the query returned nothing, so there is always a row to reduce.
                if (WriteOf.Rows.Count == 0)
                    WriteOf.Rows.Add();

                foreach (DataRow Row in DR)
                {
                    // No row is added inside this loop, so every credit accumulates into the same
                    // last row. For example, -30 from earlier transactions with credits of 5 and 2
                    // gives -37.
                    int Index = WriteOf.Rows.Count - 1;
                    WriteOf.Rows[Index]["Stock"] = Math.Round(
                        (MyDORVOTRO_Tools.GetDoubleValue(WriteOf.Rows[Index]["Stock"].ToString()) -
                            MyDORVOTRO_Tools.GetDoubleValue(Row["Credit stock"].ToString())), 8);
                }
            }
            else
            {
                // Columns are added on demand, so the table may come from either query layout.
                if (!WriteOf.Columns.Contains("InvoiceSequenceNumber"))
                    WriteOf.Columns.Add("InvoiceSequenceNumber", typeof(int));
                if (GetInfoForReturnTheGoods)
                {
                    if (!WriteOf.Columns.Contains("DocumentNumber"))
                        WriteOf.Columns.Add("DocumentNumber", typeof(string));
                }

                foreach (DataRow Row in DR)
                {
                    WriteOf.Rows.Add();
                    int Index = WriteOf.Rows.Count - 1;
                    // Credit stock is negated, which matches the sign of stock leaving in stored
                    // entries (Stock < 0).
                    WriteOf.Rows[Index]["Stock"] = Math.Round(
                        MyDORVOTRO_Tools.GetDoubleValue(Row["Credit stock"].ToString()) * -1, 8);
                    WriteOf.Rows[Index]["InvoiceSequenceNumber"] = Row.Table.Rows.IndexOf(Row) + 1;
                    WriteOf.Rows[Index]["TransactionDate"] = TransactionDate;

                    if (GetInfoForReturnTheGoods)
                    {
                        WriteOf.Rows[Index]["DocumentNumber"] = _TransactionDocumentNumber;
                        WriteOf.Rows[Index]["InvoiceQuantity"] = Math.Round(
                            MyDORVOTRO_Tools.GetDoubleValue(Row["Credit stock"].ToString()) * -1, 8);
                        WriteOf.Rows[Index]["ActualAmount"] = Math.Round(
                            MyDORVOTRO_Tools.GetDoubleValue(Row["Credit equivalent"].ToString()) * -1, 8);
                        WriteOf.Rows[Index]["ActualAmount2"] = Math.Round(
                            MyDORVOTRO_Tools.GetDoubleValue(Row["Credit equivalent2"].ToString()) * -1, 8);
                    }
                }
            }
        }

        /// <summary>
        /// Lists the current transaction's earlier receipts, with Amount calculation type 1, that
        /// returns can be matched against. These are ordinary debit-stock entries and reverse
        /// entries with negative credit stock. Each gets a one-based CurrentSequenceNumber and the
        /// transaction date.
        /// </summary>
        private void FIFO_ReturnFromCurrentTransaction(ref DataTable WriteOf, int OA_AccountsID, int OA_CostCentreID,
            int OA_CostCentreGroupID, int IndexInEntriesList, AccountWriteOffMethodENUM Metod)
        {
            if (IndexInEntriesList >= EntriesListView.Rows.Count || IndexInEntriesList <= 0)
                return;

            DataTable EntriesTemp = EntriesListView.AsEnumerable().Take(IndexInEntriesList).CopyToDataTable();
            if (EntriesTemp.Rows.Count == 0)
                return;

            DataRow[] DR;
            // [Is reverse entry]=0 separates ordinary receipts from reversals, which are booked as
            // negative credits.
            string WhereClause = "(([Debit stock]>0 AND [Is reverse entry]=0) OR ([Credit stock]<0 AND [Is reverse entry]<>0)) AND [Amount calculation type]=1 AND [OA_AccountsID]=" + OA_AccountsID.ToString() + " AND ";
            if (OA_CostCentreGroupID > 0)
                DR = EntriesTemp.Select(WhereClause + " [OA_CostCentreGroupID]='" + OA_CostCentreGroupID + "'");
            else
                DR = EntriesTemp.Select(WhereClause + " [OA_CostCentreID]='" + OA_CostCentreID + "'");

            if (!WriteOf.Columns.Contains("CurrentSequenceNumber"))
                WriteOf.Columns.Add("CurrentSequenceNumber", typeof(int));

            foreach (DataRow Row in DR)
            {
                WriteOf.Rows.Add();
                int Index = WriteOf.Rows.Count - 1;
                // Debit stock minus credit stock, so an ordinary debit receipt gives its debit stock
                // and a reversal credit gives its negated credit stock.
                WriteOf.Rows[Index]["Stock"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(Row["Debit stock"].ToString()) -
                    MyDORVOTRO_Tools.GetDoubleValue(Row["Credit stock"].ToString()), 8);
                WriteOf.Rows[Index]["CurrentSequenceNumber"] = Row.Table.Rows.IndexOf(Row) + 1;
                WriteOf.Rows[Index]["TransactionDate"] = TransactionDate;
            }
        }

        /// <summary>
        /// Builds the query for receipts from stored transactions, meaning entries with Stock &gt;
        /// 0 for the account. Stock is selected twice, as InvoiceQuantity and as remaining Stock,
        /// and the aliases match the receipt columns used by the helpers above. The group form
        /// joins OA_CostCentre and excludes entries flagged TransferWithinCostCentreGroup.
        /// </summary>
        private string FIFO_SQLCommand_InvoicesFromPrevTrnsactionString(int OA_AccountsID, int OA_CostCentreID,
            int OA_CostCentreGroupID, bool FillAdditionalFields)
        {
            string InvoiceString = @"SELECT [T].[TransactionDate],[T].[OA_TransactionsID],[E].[OA_EntriesID],[E].[Stock] AS [InvoiceQuantity],[E].[Stock] AS [Stock],[E].[Equivalent] AS [ActualAmount],[E].[Equivalent2] AS [ActualAmount2],[RelatedOA_EntriesID]" +
                (FillAdditionalFields ? ",[T].[DocumentNumber] " : " ");

            // The group form filters on the cost centres that belong to the group and not on a
            // single cost centre.
            if (OA_CostCentreGroupID > 0)
                return InvoiceString + @"FROM [OA_CostCentre] AS [W] INNER JOIN ([OA_Transactions] AS [T] INNER JOIN [OA_Entries] AS [E] " +
                    GetTransactionJoin() + @" ) ON [W].[OA_CostCentreID]=[E].[OA_CostCentreID] AND [W].[OA_CostCentreGroupID]=" + OA_CostCentreGroupID + " WHERE [E].[Stock]>0 AND ([E].[TransferWithinCostCentreGroup]=0 OR [E].[TransferWithinCostCentreGroup] IS NULL) AND [E].[OA_AccountsID]=" + OA_AccountsID.ToString() + " ";
            return InvoiceString + @"FROM [OA_Transactions] AS [T] INNER JOIN [OA_Entries] AS [E] " +
                GetTransactionJoin() + @"WHERE [E].[Stock]>0 AND [E].[OA_AccountsID]=" + OA_AccountsID.ToString() + @" AND [E].[OA_CostCentreID]=" + OA_CostCentreID + @" ";
        }

        /// <summary>
        /// Builds the query for stored amount-only entries (Stock = 0). Without extra fields it
        /// sums them per RelatedOA_EntriesID into one row per receipt, which GetExpenses then
        /// matches. With extra fields it returns each entry with its date, document number and id.
        /// </summary>
        private string FIFO_SQLCommand_ExpensesFromPrevTrnsactionString(int OA_AccountsID, int OA_CostCentreID,
            int OA_CostCentreGroupID, bool FillAdditionalFields)
        {
            string RestString = FillAdditionalFields == false ?
                "SELECT SUM([E].[Stock]) AS [Stock],SUM([E].[Equivalent]) as [Equivalent],SUM([E].[Equivalent2]) as [Equivalent2],[E].[RelatedOA_EntriesID] AS [RelatedOA_EntriesID]" :
                @"SELECT [T].[TransactionDate],[T].[DocumentNumber],[E].[Stock] AS [Stock],[E].[Equivalent] as [Equivalent],[E].[Equivalent2] as [Equivalent2],[E].[RelatedOA_EntriesID] AS [RelatedOA_EntriesID],[E].[OA_EntriesID]";


            if (OA_CostCentreGroupID > 0)
                return RestString +
                    @"FROM [OA_CostCentre] AS [W] INNER JOIN ([OA_Transactions] AS [T] INNER JOIN [OA_Entries] AS [E] " +
                    GetTransactionJoin() + @" ) ON [W].[OA_CostCentreID]=[E].[OA_CostCentreID] AND [W].[OA_CostCentreGroupID]=" + OA_CostCentreGroupID + @" WHERE [E].[Stock]=0 AND ([E].[TransferWithinCostCentreGroup]=0 OR [E].[TransferWithinCostCentreGroup] IS NULL) AND [E].[OA_AccountsID]=" + OA_AccountsID.ToString() + " " +
                    (FillAdditionalFields == false ? "GROUP BY [RelatedOA_EntriesID] " : "");

            return RestString +
                @"FROM [OA_Transactions] AS [T] INNER JOIN [OA_Entries] AS [E] " +
                    GetTransactionJoin() + @"WHERE [E].[Stock]=0 AND [E].[OA_AccountsID]=" + OA_AccountsID.ToString() + @" AND [E].[OA_CostCentreID]=" + OA_CostCentreID + @" " +
                    (FillAdditionalFields == false ? "GROUP BY [RelatedOA_EntriesID] " : "");
        }

        /// <summary>
        /// Builds the query for stored reversals: entries with negative Stock and a nonzero
        /// IsReverseEntry. Its columns match the receipt query so that GetReverseIncome can merge
        /// the rows into the receipt table.
        /// </summary>
        private string FIFO_SQLCommand_ReverceIncomeFromPrevTrnsactionString(int OA_AccountsID, int OA_CostCentreID,
            int OA_CostCentreGroupID, bool FillAdditionalFields)
        {
            string ReversIncomeString = @"SELECT [T].[TransactionDate],[T].[OA_TransactionsID],[E].[OA_EntriesID],[E].[Stock] AS [InvoiceQuantity],[E].[Stock] AS [Stock],[E].[Equivalent] AS [ActualAmount],[E].[Equivalent2] AS [ActualAmount2],[RelatedOA_EntriesID]"
                + (FillAdditionalFields ? ",[T].[DocumentNumber] " : " ");

            if (OA_CostCentreGroupID > 0)
                return ReversIncomeString + @"FROM [OA_CostCentre] AS [W] INNER JOIN ([OA_Transactions] AS [T] INNER JOIN [OA_Entries] AS [E] "
                    + GetTransactionJoin() + @" ) ON [W].[OA_CostCentreID]=[E].[OA_CostCentreID] AND [W].[OA_CostCentreGroupID]="
                    + OA_CostCentreGroupID + @" WHERE [E].[Stock]<0 AND [E].[IsReverseEntry]<>0 AND ([E].[TransferWithinCostCentreGroup]=0 OR [E].[TransferWithinCostCentreGroup] IS NULL) AND [E].[OA_AccountsID]=" + OA_AccountsID.ToString();

            return ReversIncomeString + @"FROM [OA_Transactions] AS [T] INNER JOIN [OA_Entries] AS [E] "
                + GetTransactionJoin() + @"WHERE [E].[Stock]<0 AND [E].[IsReverseEntry]<>0 AND [E].[OA_AccountsID]="
                + OA_AccountsID.ToString() + @" AND [E].[OA_CostCentreID]=" + OA_CostCentreID;
        }

        /// <summary>
        /// Builds the query for stored stock outflows: entries with negative Stock that are not
        /// reversals. FIFO selects only their summed Stock, a single negative total, while other
        /// methods list each entry's date, stock and id. For returns of goods it selects
        /// receipt-shaped columns, and FillAdditionalFields matters only in that mode.
        /// </summary>
        private string FIFO_SQLCommand_WriteOfFromPrevTrnsactionString(int OA_AccountsID, int OA_CostCentreID,
            int OA_CostCentreGroupID, AccountWriteOffMethodENUM Metod, bool FillAdditionalFields = false,
            bool GetInfoForReturnTheGoods = false)
        {
            string WriteOfString;
            if (!GetInfoForReturnTheGoods)
                WriteOfString = Metod == AccountWriteOffMethodENUM.FIFO
                    ? @"SELECT SUM([E].[Stock]) as [Stock] "
                    : @"SELECT [T].[TransactionDate],[E].[Stock] as [Stock],[E].[OA_EntriesID] ";
            else
                WriteOfString = @"SELECT [T].[TransactionDate],[T].[OA_TransactionsID],[E].[OA_EntriesID],[E].[Stock] AS [InvoiceQuantity],[E].[Stock] AS [Stock],[E].[Equivalent] AS [ActualAmount],[E].[Equivalent2] AS [ActualAmount2]"
                    + (FillAdditionalFields ? ",[T].[DocumentNumber] " : " ");

            if (OA_CostCentreGroupID > 0)
                return WriteOfString + @"FROM [OA_CostCentre] AS [W] INNER JOIN ([OA_Transactions] AS [T] INNER JOIN [OA_Entries] AS [E] "
                    + GetTransactionJoin() + @" ) ON [W].[OA_CostCentreID]=[E].[OA_CostCentreID] AND [W].[OA_CostCentreGroupID]="
                    + OA_CostCentreGroupID + @" WHERE [E].[Stock]<0 AND [E].[IsReverseEntry]=0 AND ([E].[TransferWithinCostCentreGroup]=0 OR [E].[TransferWithinCostCentreGroup] IS NULL) AND [E].[OA_AccountsID]=" + OA_AccountsID.ToString();

            return WriteOfString + @"FROM [OA_Transactions] AS [T] INNER JOIN [OA_Entries] AS [E] "
                + GetTransactionJoin() + @"WHERE [E].[Stock]<0 AND [E].[IsReverseEntry]=0 AND [E].[OA_AccountsID]="
                + OA_AccountsID.ToString() + @" AND [E].[OA_CostCentreID]=" + OA_CostCentreID;
        }
    }
}

// Items and stock documents: each class through its own public methods against a
// fresh demo database, asserting what lands in the database; then the rules those jobs rest on.
using System;
using System.Data;
using GalmeBex;
using OA_BusinessObject;
using Xunit;
using static OA.Tests.DemoDatabase;

namespace OA.Tests
{
    /// <summary>
    /// The tests share no state: each opens its own DemoDatabase in a using block, takes its
    /// DataBase from Connect, and drops the database when the block ends. Most checks pass
    /// Errors(db) as the failure message, so a failing step shows what the objects recorded.
    /// LastError is compared where the refusal code itself is what the step checks.
    /// </summary>
    public class ItemsStockTests
    {
        /// <summary>
        /// Creates and saves one item with unit "pcs", register parent account "1610" and the name
        /// "Item " plus its code, then returns the saved ID. An empty Group leaves ItemGroup unset;
        /// the first test passes a group's name here.
        /// </summary>
        static int NewItem(DataBase db, string Code, string Group = "")
        {
            Item item = new Item();
            Assert.True(item.AddNew(db), Errors(db));
            item.Code = Code;
            item.Name = "Item " + Code;
            item.Unit = "pcs";
            item.RegisterParentAccount = "1610";
            if (Group != "") item.ItemGroup = Group;
            Assert.True(item.Update(), Errors(db));
            return item.ID;
        }

        [Fact]
        public void ItemsGroupsAndServices()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();

                ItemGroup group = new ItemGroup();
                Assert.True(group.AddNew(db), Errors(db));
                group.Name = "Tools";
                Assert.True(group.Update(), Errors(db));
                // Reloading by ID before the rename makes the second Update change the stored row.
                // The list filtered on [OA_ItemGroupID] then shows "Hand tools", the name saved
                // last.
                Assert.True(group.Get(group.ID, db), Errors(db));
                group.Name = "Hand tools";
                Assert.True(group.Update(), Errors(db));
                Assert.Equal("Hand tools", group.GetDataTable(db, 0, "[OA_ItemGroupID]=" + group.ID).Rows[0]["Name"]);

                // The item is filed under the group by its name. GetByCode then reads it back with
                // that group name and the same ID that NewItem returned.
                int id = NewItem(db, "00010", "Hand tools");
                Item item = new Item();
                Assert.True(item.GetByCode("00010", db), Errors(db));
                Assert.Equal(id, item.ID);
                Assert.Equal("Hand tools", item.ItemGroup);
                item.Name = "Hammer";
                item.SalePrice = 12.5;
                Assert.True(item.Update(), Errors(db));
                // Reloading by ID shows the new name and the sale price of 12.5 were both stored,
                // and the list filtered by code agrees.
                Assert.True(item.Get(id, db), Errors(db));
                Assert.Equal("Hammer", item.Name);
                Assert.Equal(12.5, item.SalePrice);
                Assert.Equal("Hammer", item.GetDataTable(db, 0, "[Code]='00010'").Rows[0]["Name"]);

                // A weighed item: the scale's code carries the weight after the 7-digit item code;
                // a second weighed item under the same 7 digits is refused.
                Item weighed = new Item();
                // A five-digit code, with CodeContainsWeight set, so the scale code below is read
                // as item digits followed by a weight.
                Assert.True(weighed.AddNew(db), Errors(db));
                weighed.Code = "20001";
                weighed.CodeContainsWeight = true;
                weighed.Name = "Cheese";
                Assert.True(weighed.Update(), Errors(db));
                double kg = 0;
                // GetIDAndWeightByCode returns the item ID as a string and writes the weight into
                // kg through ref. "2000100" are the seven code digits, and they find item "20001";
                // the trailing "01250" comes back as 1.25.
                Assert.Equal(weighed.ID.ToString(), new Item().GetIDAndWeightByCode("200010001250", ref kg, db));
                Assert.Equal(1.25, kg);
                // The same object is reused for a second new record. Code "2000100" is exactly the
                // seven digits that resolved to "20001" above, so Update returns false and 51127
                // is the last error recorded.
                Assert.True(weighed.AddNew(db), Errors(db));
                weighed.Code = "2000100";
                weighed.CodeContainsWeight = true;
                Assert.False(weighed.Update());
                Assert.Equal("51127", LastError(db));

                // A service is added, read back, listed by code and deleted through the same calls
                // as an item. Its unit is set, but no register account is.
                Service service = new Service();
                Assert.True(service.AddNew(db), Errors(db));
                service.Code = "S01";
                service.Name = "Delivery";
                service.Unit = "pcs";
                Assert.True(service.Update(), Errors(db));
                Assert.True(service.Get(service.ID, db), Errors(db));
                Assert.Equal("Delivery", service.Name);
                Assert.Equal("Delivery", service.GetDataTable(db, 0, "[Code]='S01'").Rows[0]["Name"]);
                Assert.True(service.Delete(service.ID, db), Errors(db));

                // Only the plain item and the group are deleted here. The weighed item "20001" is
                // left in place.
                Assert.True(item.Delete(id, db), Errors(db));
                Assert.True(group.Delete(group.ID, db), Errors(db));
                // The query looks for S01 in OA_Items, so services are stored in the same table as
                // items. Neither 00010 nor S01 is found after their deletes, and the group's row
                // count is back to zero.
                Assert.Equal("2000100", demo.Scalar("SELECT group_concat(Code) FROM OA_Items WHERE Code IN ('00010','S01','2000100')"));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_ItemGroup WHERE OA_ItemGroupID=" + group.ID)));
            }
        }

        /// <summary>
        /// Makes sure a debtor/creditor with this code exists. When Get finds it, the method
        /// returns at once, so Accept, Sell and the tests can all call it for the same code without
        /// creating a second record. AddNew's result is not checked; only Update is asserted.
        /// </summary>
        static void NewParty(DataBase db, string Code)
        {
            DebitorCreditor dc = new DebitorCreditor();
            if (dc.Get(Code, db)) return;
            dc.AddNew(db);
            dc.Code = Code;
            dc.Name = "Party " + Code;
            Assert.True(dc.Update(), Errors(db));
        }

        // An accept operation as Form1's supply button posts it: Quantity of the item at Price (VAT 18%).
        static int Accept(DataBase db, int ItemID, double Quantity, double Price)
        {
            // Makes sure the seller record exists before SellerCode names it.
            NewParty(db, "206033754");
            AcceptOperation op = new AcceptOperation();
            Assert.True(op.AddNew(db), Errors(db));
            op.SellerCode = "206033754";
            // A minute back: a later document reads the stock up to its own date, in whole seconds.
            op.DocumentDate = DateTime.Now.AddMinutes(-1);
            // Rows.Add() with no values, then indexing Rows[0], relies on a new document starting
            // with an empty line table, so the added row is the only one.
            DataTable items = op.GetDataTableItems();
            items.Rows.Add();
            items.Rows[0]["OA_ItemsID"] = ItemID;
            items.Rows[0]["Quantity"] = Quantity;
            items.Rows[0]["Price"] = Price;
            // The price is taken as VAT-inclusive. 10 at 2 gives 20, and 20 / 1.18 ≈ 16.95 is the
            // invoice amount and cost base that later checks expect.
            items.Rows[0]["VATRate"] = 18;
            // This supplier code is what ReturnToSupplier later types in to find the item and its
            // last price.
            items.Rows[0]["Supplier item code"] = "S-" + ItemID;
            // Entries are built before Update, the order every document in this class follows; the
            // returned ID is the saved document's.
            Assert.True(op.CreateTransactionEntries(), Errors(db));
            Assert.True(op.Update(), Errors(db));
            return op.ID;
        }

        // The item's stock as ItemsBalances reads it from the entries (its list itself is refused
        // without the managerial licence, see below).
        static double Stock(DataBase db, int ItemID)
        {
            // The report is read at the current moment, so an accept dated a minute back is
            // included.
            DPCC now = new DPCC();
            now.Date = DateTime.Now;
            ItemsBalances report = new ItemsBalances();
            // The returned table is ignored. Without the managerial licence it has no rows, and
            // the call leaves error 51214 in db until it is cleared. The stock comes from
            // EntriesForBalance instead.
            report.GetDataTable(db, now);
            double stock = 0;
            // EntriesForBalance may hold several rows for one item, one per cost centre, so their
            // Stock values are summed. An item with no rows gives 0.
            foreach (DataRow r in report.EntriesForBalance.Rows)
                if (Convert.ToInt32(r["OA_ItemsID"]) == ItemID) stock += Convert.ToDouble(r["Stock"]);
            return stock;
        }

        // An accept operation with a delivery service shared onto the goods as invoice expense.
        [Fact]
        public void AcceptOperationWithInvoiceExpenseListGetUpdateResetPricesDelete()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                int item = NewItem(db, "00001");
                Service delivery = new Service();
                Assert.True(delivery.AddNew(db), Errors(db));
                delivery.Name = "Delivery";
                Assert.True(delivery.Update(), Errors(db));
                NewParty(db, "206033754");

                AcceptOperation op = new AcceptOperation();
                Assert.True(op.AddNew(db), Errors(db));
                op.SellerCode = "206033754";
                DataTable items = op.GetDataTableItems();
                // Each entry holds an item ID, quantity, price and the invoice-expense flag: 10 of
                // the item at 2, and one delivery at 11.8 marked as an expense.
                object[][] lines = { new object[] { item, 10, 2, false }, new object[] { delivery.ID, 1, 11.8, true } };
                foreach (object[] line in lines)
                {
                    DataRow row = items.NewRow();   // as a grid adds it: numbered by the class
                    items.Rows.Add(row);
                    row["OA_ItemsID"] = line[0];
                    row["Quantity"] = line[1];
                    row["Price"] = line[2];
                    row["VATRate"] = 18;
                    row["Is invoice expense"] = line[3];
                }
                // The expense lines are copied into the invoice-expenses table first; then
                // ExpenseCostSharing spreads them over the goods. Both steps come before
                // CreateTransactionEntries and Update.
                Assert.True(op.CopyOperationItemsToInvoiceExpensesItemsTable(), Errors(db));
                op.ExpenseCostSharing();
                Assert.True(op.CreateTransactionEntries(), Errors(db));
                Assert.True(op.Update(), Errors(db));
                int id = op.ID;
                Assert.Equal(10.0, Stock(db, item));
                DataRow invoice = new InvoiceItemsAndExpenses().GetDataTable(db, id).Rows[0];
                // 16.95 is 20 net of 18% VAT. The expense of 10 is 11.8 net of VAT, shared wholly
                // onto the only goods line. The actual amount is 16.95 + 10 = 26.95.
                Assert.Equal("16.95 10 26.95", invoice["Invoice amount"] + " " + invoice["Expense"] + " " + invoice["Actual amount"]);

                // The list, filtered by transaction ID, exposes the seller in a "Seller code"
                // column.
                Assert.Equal("206033754", op.GetDataTable(db, 0, "[OA_TransactionsID]=" + id).Rows[0]["Seller code"]);

                Assert.True(op.GetByID(id, db), Errors(db));
                // Amount is the gross total of both lines: 10 × 2 + 1 × 11.8 = 31.8.
                Assert.Equal(31.8, op.Amount);
                op.DocumentComment = "Checked";
                // reason starts at 0, so after ResetPrices the equality shows the handler ran and
                // received the reason that was passed in.
                SalePriceChangingReasonENUM reason = 0;
                op.BeforeAcceptResetPrices += (sender, e) => reason = e.ResetSalePriceReason;
                op.ResetPrices(0, SalePriceChangingReasonENUM.ResetSalePriceReason_CurrrencyRate);
                Assert.Equal(SalePriceChangingReasonENUM.ResetSalePriceReason_CurrrencyRate, reason);
                // The Update after ResetPrices still stores the new comment, as the direct read of
                // OA_Transactions confirms.
                Assert.True(op.Update(), Errors(db));
                Assert.Equal("Checked", demo.Scalar("SELECT DocumentComment FROM OA_Transactions WHERE OA_TransactionsID=" + id));

                // SupplyOperation's revenue-service marks work on any saved transaction.
                SupplyOperation supply = new SupplyOperation();
                // The three setters are given the accept document's ID, so they write
                // revenue-service IDs and numbers onto any OA_Transactions row. The && chain stops
                // at the first false. The quote in "V'7" is stored and read back as typed.
                Assert.True(supply.SetVAT(db, id, 7, "V'7") && supply.SetWaybill(db, id, 8, "W8") && supply.SetTaxDocument(db, id, 9, "T9"), Errors(db));
                Assert.Equal("7 V'7 8 W8 9 T9", demo.Scalar("SELECT RS_VAT_ID||' '||RS_VAT_Number||' '||RS_Waybill_ID||' '||RS_Waybill_Number||' '||RS_TaxDocument_ID||' '||RS_TaxDocument_Number FROM OA_Transactions WHERE OA_TransactionsID=" + id));
                // id + 1 names no transaction in this database, so SetVAT returns false.
                Assert.False(supply.SetVAT(db, id + 1, 1, "none"));
                // No item carries "RS-1". The check is only that the returned table has its "Item
                // code" column.
                Assert.True(supply.GetDataTableByRSItemCode("RS-1", db).Columns.Contains("Item code"), Errors(db));

                // Removing a saved line renumbers the one left.
                AcceptOperation edit = new AcceptOperation();
                // edit is a second instance loaded from the saved document and is never saved, so
                // op.Delete below still removes the document as stored.
                Assert.True(edit.GetByID(id, db), Errors(db));
                edit.GetDataTableItems().Rows[0].Delete();
                // The delivery line, saved as number 2, is now Rows[0] with sequence number 1, so
                // the deleted row is no longer in Rows.
                Assert.Equal("1:" + delivery.ID, edit.GetDataTableItems().Rows[0]["SequenceNumber"] + ":" + edit.GetDataTableItems().Rows[0]["OA_ItemsID"]);

                // Deleting removes the document's managerial entries and takes its 10 back out of
                // stock.
                Assert.True(op.Delete(id, db), Errors(db));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_ManagerialEntries WHERE OA_TransactionsID=" + id)));
                Assert.Equal(0.0, Stock(db, item));
            }
        }

        [Fact]
        public void WriteOffOperationTakesStockOutOfTheInvoiceLine()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                int item = NewItem(db, "00001");
                // The accept's ID is kept so its invoice line can be read after the write-off.
                int accept = Accept(db, item, 10, 2);

                WriteOffOperation op = new WriteOffOperation();
                Assert.True(op.AddNew(db), Errors(db));
                DataTable items = op.GetDataTableItems();
                items.Rows.Add();
                items.Rows[0]["OA_ItemsID"] = item;
                items.Rows[0]["Quantity"] = 4;
                items.Rows.Add();
                items.Rows[1]["OA_ItemsID"] = item;
                items.Rows[1].Delete();   // a line removed again before the save
                // A row that is added and then deleted before any AcceptChanges leaves the
                // DataTable at once, so only the 4-piece line is posted.
                Assert.True(op.CreateTransactionEntries(), Errors(db));
                Assert.True(op.Update(), Errors(db));
                int id = op.ID;
                // 10 accepted − 4 written off = 6.
                Assert.Equal(6.0, Stock(db, item));
                // At cost: 4 of the 10 accepted for 16.95 net of VAT.
                Assert.Equal(6.78, Convert.ToDouble(demo.Scalar("SELECT SUM(e.Amount) FROM OA_Entries e JOIN OA_Accounts a ON a.OA_AccountsID=e.OA_AccountsID WHERE a.Account='7110' AND e.OA_TransactionsID=" + id)));

                // The accepted invoice line, and what FIFO has taken from it.
                DataRow invoice = new InvoiceItemsAndExpenses().GetDataTable(db, accept).Rows[0];
                // The invoice columns trace the FIFO taking: 10 received, 4 written off, 6 left.
                Assert.Equal("10 4 6", invoice["Invoice quantity"] + " " + invoice["WriteOff quantity"] + " " + invoice["Balance (quantity)"]);

                Assert.Equal(1, op.GetDataTable(db, 0, "[OA_TransactionsID]=" + id).Rows.Count);
                // Get reloads the saved write-off, and the changed comment is stored by the next
                // Update.
                Assert.True(op.Get(id, db), Errors(db));
                op.DocumentComment = "Broken";
                Assert.True(op.Update(), Errors(db));
                Assert.Equal("Broken", demo.Scalar("SELECT DocumentComment FROM OA_Transactions WHERE OA_TransactionsID=" + id));

                // A copy as a new document, numbered next, takes 4 more.
                WriteOffOperation copy = new WriteOffOperation();
                // Duplicate loads the saved document into copy as a new one. Entries are rebuilt
                // from its lines before it is saved.
                Assert.True(copy.Duplicate(db, id), Errors(db));
                Assert.True(copy.CreateTransactionEntries() && copy.Update(), Errors(db));
                // The original keeps number 1 and the copy takes number 2.
                Assert.Equal("1 2", op.DocumentNumber + " " + copy.DocumentNumber);
                // 6 − 4 taken by the copy = 2.
                Assert.Equal(2.0, Stock(db, item));

                // Deleting both write-offs returns all 8 pieces: stock is back to 10.
                Assert.True(op.Delete(id, db) && copy.Delete(copy.ID, db), Errors(db));
                Assert.Equal(10.0, Stock(db, item));
            }
        }

        [Fact]
        public void ReturnToSupplierSendsStockBack()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                int item = NewItem(db, "00001");
                Accept(db, item, 10, 2);

                ReturnToSupplier op = new ReturnToSupplier();
                Assert.True(op.AddNew(db), Errors(db));
                op.SellerCode = "206033754";
                DataTable items = op.GetDataTableItems();
                items.Rows.Add();
                // The supplier's own code finds the item and its last price from that supplier.
                items.Rows[0]["Supplier item code"] = "S-" + item;
                // Setting only the supplier code fills OA_ItemsID and Price in the same row. The
                // price is 2, the accept's price for that code.
                Assert.Equal(item + " 2", items.Rows[0]["OA_ItemsID"] + " " + items.Rows[0]["Price"]);
                items.Rows[0]["Quantity"] = 3;
                Assert.True(op.CreateTransactionEntries(), Errors(db));
                Assert.True(op.Update(), Errors(db));
                int id = op.ID;
                // 10 − 3 returned = 7.
                Assert.Equal(7.0, Stock(db, item));
                // Accounts whose name starts with "3110 " receive 3 × 2 = 6.0.
                Assert.Equal(6.0, Convert.ToDouble(demo.Scalar("SELECT SUM(e.Amount) FROM OA_Entries e JOIN OA_Accounts a ON a.OA_AccountsID=e.OA_AccountsID WHERE e.OA_TransactionsID=" + id + " AND a.Account LIKE '3110 %'")));

                Assert.Equal(1, op.GetDataTable(db, 0, "[OA_TransactionsID]=" + id).Rows.Count);
                Assert.True(op.Get(id, db), Errors(db));
                // Get restores the seller code from the saved document.
                Assert.Equal("206033754", op.SellerCode);
                Assert.True(op.Delete(id, db), Errors(db));
                // Deleting the return brings the 3 pieces back.
                Assert.Equal(10.0, Stock(db, item));
            }
        }

        [Fact]
        public void ReturnFromCustomerBringsStockIn()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                int item = NewItem(db, "00001");
                Accept(db, item, 10, 2);
                NewParty(db, "01001001");

                ReturnFromCustomer op = new ReturnFromCustomer();
                Assert.True(op.AddNew(db), Errors(db));
                op.BuyerCode = "01001001";
                DataTable items = op.GetDataTableItems();
                items.Rows.Add();
                items.Rows[0]["OA_ItemsID"] = item;
                items.Rows[0]["Quantity"] = 2;
                // The sale price of 5.9 per piece is separate from the prime cost reset below.
                items.Rows[0]["Price"] = 5.9;
                // The subscribed handler is asked, then the prime cost comes from the stock's
                // balance: 16.95 for 10.
                PrimeCostChangingReasonENUM reason = 0;
                op.BeforeReturnFromCustomerResetPrices += (sender, e) => reason = e.ResetPrimeCostReason;
                op.SetNewPrimeCosts(PrimeCostChangingReasonENUM.ResetPrimeCostReason_DocumentDate);
                Assert.Equal(PrimeCostChangingReasonENUM.ResetPrimeCostReason_DocumentDate, reason);
                // 1.695 = 16.95 / 10, the accepted cost per piece, compared to 8 decimal places.
                Assert.Equal(1.695, Convert.ToDouble(items.Rows[0]["Unit prime cost"]), 8);
                Assert.True(op.CreateTransactionEntries(), Errors(db));
                Assert.True(op.Update(), Errors(db));
                int id = op.ID;
                // 10 + 2 returned = 12.
                Assert.Equal(12.0, Stock(db, item));
                // The buyer's side, on accounts starting with "1410 ", is −(2 × 5.9) = −11.8.
                Assert.Equal(-11.8, Convert.ToDouble(demo.Scalar("SELECT SUM(e.Amount) FROM OA_Entries e JOIN OA_Accounts a ON a.OA_AccountsID=e.OA_AccountsID WHERE e.OA_TransactionsID=" + id + " AND a.Account LIKE '1410 %'")));
                // The stock side, on accounts starting with "1610 ", is taken at prime cost: 2 ×
                // 1.695 = 3.39, compared to 6 decimal places.
                Assert.Equal(3.39, Convert.ToDouble(demo.Scalar("SELECT SUM(e.Amount) FROM OA_Entries e JOIN OA_Accounts a ON a.OA_AccountsID=e.OA_AccountsID WHERE e.OA_TransactionsID=" + id + " AND a.Account LIKE '1610 %'")), 6);

                Assert.Equal(1, op.GetDataTable(db, 0, "[OA_TransactionsID]=" + id).Rows.Count);
                Assert.True(op.Get(id, db), Errors(db));
                Assert.Equal("01001001", op.BuyerCode);
                Assert.True(op.Delete(id, db), Errors(db));
                // Deleting the return takes the 2 pieces back out.
                Assert.Equal(10.0, Stock(db, item));
            }
        }

        // A sale as a caller makes it: the buyer, two rows at 5.9 (VAT 18% within).
        static SupplyOperation Sell(DataBase db, int Item1, int Item2)
        {
            // The buyer is created by code and then loaded again to get the ID that BuyerID needs.
            NewParty(db, "01001001");
            DebitorCreditor buyer = new DebitorCreditor();
            Assert.True(buyer.Get("01001001", db), Errors(db));
            SupplyOperation op = new SupplyOperation();
            Assert.True(op.AddNew(db), Errors(db));
            op.BuyerID = buyer.ID;
            op.DocumentComment = "Sale";
            DataTable items = op.GetDataTableItems();
            // 4 of Item1 and 2 of Item2, each at 5.9. No VAT rate is set on these rows.
            object[][] lines = { new object[] { Item1, 4 }, new object[] { Item2, 2 } };
            foreach (object[] line in lines)
            {
                DataRow row = items.NewRow();
                items.Rows.Add(row);
                row["OA_ItemsID"] = line[0];
                row["Quantity"] = line[1];
                row["Price"] = 5.9;
            }
            // The document is returned unsaved, so each test decides whether to build entries and
            // save, or to change it first, as the due-date test does.
            return op;
        }

        [Fact]
        public void SupplyOperationSellsStockToABuyer()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                int item1 = NewItem(db, "00001"), item2 = NewItem(db, "00002");
                Accept(db, item1, 10, 2);
                Accept(db, item2, 10, 2);

                SupplyOperation op = Sell(db, item1, item2);
                Assert.True(op.CreateTransactionEntries(), Errors(db));
                Assert.True(op.Update(), Errors(db));
                int id = op.ID;
                // 10 − 4 and 10 − 2.
                Assert.Equal("6 8", Stock(db, item1) + " " + Stock(db, item2));
                // 35.4 to the buyer, 30 revenue and 5.4 VAT; at cost 6 of the 20 accepted for 1.695 each.
                Func<string, double> Posted = account => Convert.ToDouble(demo.Scalar("SELECT ROUND(SUM(e.Amount),2) FROM OA_Entries e JOIN OA_Accounts a ON a.OA_AccountsID=e.OA_AccountsID WHERE e.OA_TransactionsID=" + id + " AND a.Account LIKE '" + account + "'"));
                // 6 × 5.9 = 35.4 gross, and 35.4 / 1.18 = 30 net plus 5.4 VAT, both posted
                // negative. 6 × 1.695 = 10.17 leaves the 1610 accounts and is posted on 7110.
                Assert.Equal("35.4 -30 -5.4 -10.17 10.17", Posted("1410 %") + " " + Posted("6110") + " " + Posted("3330") + " " + Posted("1610 %") + " " + Posted("7110"));

                DataTable list = null;
                // ListFillData fills the table passed by ref as null, and its row carries "Buyer
                // code".
                Assert.True(op.ListFillData(db, ref list, 0, "[OA_TransactionsID]=" + id), Errors(db));
                Assert.Equal("01001001", list.Rows[0]["Buyer code"]);
                SupplyOperation read = new SupplyOperation();
                Assert.True(read.Get(id, db), Errors(db));
                // The reloaded sale has the saved comment and both lines.
                Assert.Equal("Sale 2", read.DocumentComment + " " + read.GetDataTableItems().Rows.Count);
                Assert.Equal(op.BuyerID, read.BuyerID);
                // A line removed on the screen leaves the table; resetting the prices and the save go on without it.
                read.GetDataTableItems().Rows[1].Delete();
                // ResetPrices runs on the remaining line after the delete, before entries are
                // rebuilt.
                read.ResetPrices(0, SalePriceChangingReasonENUM.ResetSalePriceReason_SalePriceType);
                Assert.True(read.CreateTransactionEntries() && read.Update(), Errors(db));
                // Item2's 2 pieces come back, while item1 stays at 6.
                Assert.Equal("6 10", Stock(db, item1) + " " + Stock(db, item2));

                // Deleting the sale restores both items and leaves no managerial entries for it.
                Assert.True(read.Delete(id, db), Errors(db));
                Assert.Equal("10 10", Stock(db, item1) + " " + Stock(db, item2));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_ManagerialEntries WHERE OA_TransactionsID=" + id)));
            }
        }

        [Fact]
        public void ASupplyDueBeforeItsDateIsRefused()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                // No goods are accepted first; the refusal checked here is the due date.
                SupplyOperation op = Sell(db, NewItem(db, "00001"), NewItem(db, "00002"));
                op.DueDate = op.DocumentDate.AddDays(-1);
                // CreateTransactionEntries accepts the dates, and the refusal comes only at
                // Update.
                Assert.True(op.CreateTransactionEntries(), Errors(db));
                Assert.False(op.Update());
                Assert.Equal("51234", LastError(db));
                // Counts transactions of the type with this GUID. Zero shows the refused document
                // left no row.
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_Transactions t JOIN OA_TransactionTypes y ON y.OA_TransactionTypesID=t.OA_TransactionTypesID WHERE y.GUID='51FB3A8D-1B84-4668-B7F9-1F69D269E9B6'")));
            }
        }

        // No dongle: the evaluation copy has no managerial-accounting licence, so these objects
        // refuse to save and their lists come back empty, each with error 51214.
        [Fact]
        public void ManagerialObjectsAreRefusedWithoutTheLicence()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                int item = NewItem(db, "00001");

                Manufacturers maker = new Manufacturers();
                Assert.True(maker.AddNew(db), Errors(db));
                maker.Name = "Maker";
                // Update returns false with 51214, and the list reads back no rows.
                Assert.False(maker.Update());
                Assert.Equal("51214", LastError(db));
                Assert.Equal(0, maker.GetDataTable(db).Rows.Count);

                SalePriceTypes types = new SalePriceTypes();
                Assert.True(types.AddNew(db), Errors(db));
                types.Description = "Retail";
                Assert.False(types.Update());
                Assert.Equal("51214", LastError(db));

                // The sale price list reads the items; a price is not saved.
                SalePrices prices = new SalePrices();
                Assert.Equal("Item 00001", prices.GetDataTable(db, 0, "[Code]='00001'").Rows[0]["Name"]);
                // Get returns true even though the "Retail" type was never stored.
                Assert.True(prices.Get(db, item, "Retail"), Errors(db));
                prices.SalePrice = 5;
                Assert.False(prices.Update());
                Assert.Equal("51214", LastError(db));

                CostCentre shop = new CostCentre();
                // Cost centres are not refused: the shop saves and is found by name below.
                Assert.True(shop.AddNew(1, db), Errors(db));
                shop.CostCentreName = "Shop";
                Assert.True(shop.Update(), Errors(db));
                OrdersOfTransfers order = new OrdersOfTransfers();
                Assert.True(order.AddNew(db), Errors(db));
                order.CostCentreTo = "Shop";
                // Setting CostCentreTo by name resolves ToOA_CostCentreID to the shop's ID.
                Assert.Equal(shop.ID, order.ToOA_CostCentreID);
                DataTable items = order.GetDataTableItems();
                items.Rows.Add();
                items.Rows[0]["OA_ItemsID"] = item;
                items.Rows[0]["Quantity"] = 1;
                SalePriceChangingReasonENUM reason = 0;
                order.BeforeOrdersOfTransferResetPrices += (sender, e) => reason = e.SalePriceChangingReason;
                order.ResetPrices(0, SalePriceChangingReasonENUM.ResetSalePriceReason_SalePriceType);
                Assert.Equal(SalePriceChangingReasonENUM.ResetSalePriceReason_SalePriceType, reason);
                // A second handler is added that cancels; the first one stays subscribed as well.
                order.BeforeOrdersOfTransferResetPrices += (sender, e) => e.Cancel = true;
                // Wholesale is inserted by SQL because SalePriceTypes.Update is refused.
                demo.Scalar("INSERT INTO OA_SalePriceTypes (Description) VALUES ('Wholesale')");
                order.SalePriceType = "Wholesale";   // cancelled: the type stays as it was
                // "0:" means the ID is still 0 and the name is still empty.
                Assert.Equal("0:", order.OA_SalePriceTypesID + ":" + order.SalePriceType);
                items.Rows.Add();
                items.Rows[1]["OA_ItemsID"] = item;
                items.AcceptChanges();   // as a saved order's lines
                // After AcceptChanges, the deleted row stays in the table in the Deleted state,
                // unlike the write-off's added-then-deleted row.
                items.Rows[1].Delete();
                // Fill_ItemsDataTable builds ItemsDataTable from the lines, and only the live line
                // comes through.
                order.Fill_ItemsDataTable("OA_ManagerialEntriesID");
                Assert.Single(order.ItemsDataTable.Rows);
                Assert.False(order.Update());
                Assert.Equal("51214", LastError(db));
                Assert.Equal(0, order.GetDataTable(db).Rows.Count);

                // The stock reports still read their columns, with no rows.
                Accept(db, item, 10, 2);
                DPCC today = new DPCC();
                today.Date = DateTime.Now;
                today.DiapazonStartDate = DateTime.Now;
                today.DiapazonEndDate = DateTime.Now;
                // Errors are cleared first, so the single error counted afterwards comes from this
                // report alone.
                db.ErrorClear();
                ItemsBalances report = new ItemsBalances();
                DataTable balances = report.GetDataTable(db, today);
                // The error text starts with its five-digit code.
                Assert.Equal("51214", Errors(db).Substring(0, 5));
                Assert.True(1 == db.ErrorDataTable.Rows.Count, Errors(db));
                Assert.True(balances.Columns.Contains("Stock") && balances.Rows.Count == 0);
                // Its stock by item and cost centre is still read from the entries.
                Assert.Contains(report.EntriesForBalance.Select("OA_ItemsID=" + item), r => Convert.ToDouble(r["Stock"]) == 10);
                db.ErrorClear();
                DataTable turnover = new ItemsTurnover().GetDataTable(db, today);
                Assert.Equal("51214", Errors(db).Substring(0, 5));
                Assert.True(1 == db.ErrorDataTable.Rows.Count, Errors(db));
                Assert.True(turnover.Columns.Contains("Code") && turnover.Rows.Count == 0);

                // Four counts are summed, so any stored manufacturer, price type, price or
                // transaction of the GUID's type makes the total non-zero.
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT (SELECT COUNT(*) FROM OA_Manufacturers WHERE Name='Maker')+(SELECT COUNT(*) FROM OA_SalePriceTypes WHERE Description='Retail')+(SELECT COUNT(*) FROM OA_SalePrices WHERE OA_ItemsID=" + item + ")+(SELECT COUNT(*) FROM OA_Transactions t JOIN OA_TransactionTypes y ON y.OA_TransactionTypesID=t.OA_TransactionTypesID WHERE y.GUID='C996BECD-7441-4D07-988D-4A1C2190383D')")));
            }
        }

        [Fact]
        public void WriteOffOfMoreThanTheStockIsRefused()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                int item = NewItem(db, "00001");
                Accept(db, item, 10, 2);

                WriteOffOperation op = new WriteOffOperation();
                Assert.True(op.AddNew(db), Errors(db));
                DataTable items = op.GetDataTableItems();
                items.Rows.Add();
                items.Rows[0]["OA_ItemsID"] = item;
                // 11 is one more than the 10 accepted.
                items.Rows[0]["Quantity"] = 11;
                // Entries are still built; the refusal comes at Update.
                Assert.True(op.CreateTransactionEntries(), Errors(db));
                Assert.False(op.Update());
                // The code is searched for in all recorded errors, not only in the last one.
                Assert.Contains("51042", Errors(db));
                Assert.Equal(10.0, Stock(db, item));
                // No transaction of the type with this GUID was stored.
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_Transactions t JOIN OA_TransactionTypes y ON y.OA_TransactionTypesID=t.OA_TransactionTypesID WHERE y.GUID='D8EBEA85-FF7A-4459-8293-6F280D17A818'")));
            }
        }

        [Fact]
        public void TheEvaluationCopyRefusesThe31stItem()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                // The "00000" format gives the codes 00001 to 00030.
                for (int i = 1; i <= 30; i++) NewItem(db, i.ToString("00000"));
                Item item = new Item();
                Assert.True(item.AddNew(db), Errors(db));
                item.Code = "00031";
                item.Name = "One too many";
                // The 31st item is refused at Update with 51205.
                Assert.False(item.Update());
                Assert.Equal("51205", LastError(db));
                // The count shows the refused item was not stored.
                Assert.Equal(30L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_Items")));
            }
        }

        [Fact]
        public void AcceptedBoxesAreStockedInTheItemsRegisterUnit()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                // The unit is inserted by SQL so the item's unit row can name it.
                demo.Scalar("INSERT INTO OA_StockUnits (Unit) VALUES ('box')");
                Item item = new Item();
                Assert.True(item.AddNew(db), Errors(db));
                item.Code = "00001";
                item.Name = "Nails";
                item.RegisterParentAccount = "1610";
                // The item's unit row says one box holds Measure = 10 of the register unit.
                DataRow box = item.ItemUnitsView.NewRow();
                item.ItemUnitsView.Rows.Add(box);
                box["Related unit"] = "box";
                box["Measure"] = 10;            // 1 box = 10 pcs
                Assert.True(item.Update(), Errors(db));
                // Update stores the measure as StockRegisterRate 10.
                Assert.Equal(10.0, Convert.ToDouble(demo.Scalar("SELECT StockRegisterRate FROM OA_ItemStockUnits WHERE OA_ItemsID=" + item.ID)));

                NewParty(db, "206033754");
                AcceptOperation op = new AcceptOperation();
                Assert.True(op.AddNew(db), Errors(db));
                op.SellerCode = "206033754";
                DataTable items = op.GetDataTableItems();
                items.Rows.Add(items.NewRow());
                items.Rows[0]["OA_ItemsID"] = item.ID;
                // The line is entered in boxes, at 11.8 per box.
                items.Rows[0]["Unit"] = "box";
                items.Rows[0]["Quantity"] = 2;
                items.Rows[0]["Price"] = 11.8;
                Assert.True(op.CreateTransactionEntries(), Errors(db));
                Assert.True(op.Update(), Errors(db));
                // 2 boxes × 10 = 20 in stock.
                Assert.Equal(20.0, Stock(db, item.ID));
            }
        }
    }
}

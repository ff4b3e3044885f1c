// Orders (OrdersFromByuers, OrdersToSupplyers, ProformaInvoices) and manufacturing (
// ManufacturingDesign, ManufacturingExecution, ManufacturingExecutionOrder, CostDriver) through
// their own public methods against a fresh demo database. With no dongle the managerial accounting
// and manufacturing licences are 0, so the classes that check them refuse to write (51214, 51228).
using System;
using System.Data;
using OA_BusinessObject;
using Xunit;
using static OA.Tests.DemoDatabase;

namespace OA.Tests
{
    public class OrdersManufacturingTests
    {
        /// <summary>
        /// Compares both sides as text, so the match holds whatever type the ErrorNumber column
        /// has. Errors pile up in db.ErrorDataTable until it is cleared, so a hit may come from any
        /// earlier call on the same connection.
        /// </summary>
        static bool HasError(DataBase db, int number)
        {
            foreach (DataRow r in db.ErrorDataTable.Rows) if (r["ErrorNumber"].ToString() == number.ToString()) return true;
            return false;
        }

        /// <summary>
        /// COUNT(*) comes back from Scalar as an object; converting it to long lets the asserts
        /// compare against long literals such as 1L.
        /// </summary>
        static long Count(DemoDatabase demo, string sql) { return Convert.ToInt64(demo.Scalar(sql)); }

        // A buyer and an item, made the way Form1's supply operation makes them.
        static int Buyer(DataBase db)
        {
            // The code "206033754" is the one that later tests use as the seller code, so the
            // party has to exist before those documents refer to it.
            DebitorCreditor dc = new DebitorCreditor();
            dc.AddNew(db);
            dc.Code = "206033754";
            dc.Name = "New organization";
            Assert.True(dc.Update(), Errors(db));
            return dc.ID;
        }

        static int NewItem(DataBase db, string code)
        {
            Item item = new Item();
            item.AddNew(db);
            item.Code = code;
            item.Name = "Item " + code;
            // The register parent account is set so the item's stock posts under 1610, the account
            // the expected entries in these tests show for items.
            item.RegisterParentAccount = "1610";
            Assert.True(item.Update(), Errors(db));
            return item.ID;
        }

        static void AddItemRow(DataTable items, int itemID, double quantity, double price)
        {
            // Adds a blank row and then fills the last row, so the helper can be called several
            // times to append more lines to the same table.
            items.Rows.Add(items.NewRow());
            DataRow r = items.Rows[items.Rows.Count - 1];
            r["OA_ItemsID"] = itemID;
            r["Quantity"] = quantity;
            r["Price"] = price;
        }

        // An order row of the given transaction type, written straight into the file.
        static int OrderRow(DemoDatabase demo, string guid, int itemID)
        {
            // The INSERT ... SELECT takes OA_TransactionTypesID from the type row with the given
            // GUID. last_insert_rowid() in the same batch returns the new transaction's id. The
            // amount 30 matches the entry below: 3 × 10.
            long id = Convert.ToInt64(demo.Scalar("INSERT INTO OA_Transactions (OA_TransactionTypesID,DocumentDate,TransactionDate,NumericDocumentNumber,IsStartBalance,DocumentComment,Amount) " +
                "SELECT OA_TransactionTypesID,'2026-01-10 00:00:00','2026-01-10 00:00:00',7,0,'stored',30 FROM OA_TransactionTypes WHERE GUID='" + guid + "'; SELECT last_insert_rowid()"));
            // One managerial entry line: quantity 3 at price 10 gives amount 30. This lets Get
            // read back both the header and the items.
            demo.Scalar("INSERT INTO OA_ManagerialEntries (OA_TransactionsID,SequenceNumber,OA_ItemsID,Quantity,Price,Amount) VALUES (" + id + ",1," + itemID + ",3,10,30)");
            return (int)id;
        }

        [Fact]
        public void OrdersListAddNewUpdateGetDelete()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                int buyer = Buyer(db);
                int item = NewItem(db, "00001");

                // Proforma invoice: the whole round without a sale price type.
                ProformaInvoices pro = new ProformaInvoices();
                // A fresh database holds no proforma invoices, so the list starts empty.
                Assert.Equal(0, pro.GetDataTable(db).Rows.Count);
                Assert.True(pro.AddNew(db), Errors(db));
                // AddNew gives the first document the number 1.
                Assert.Equal(1, pro.DocumentNumber);
                pro.ReceiverID = buyer;
                pro.DocumentComment = "first";
                pro.CostCentreName = "Main warehouse";
                AddItemRow(pro.GetDataTableItems(), item, 2, 5);
                Assert.True(pro.Update(), Errors(db));
                int proID = pro.ID;
                // Amount 10 is 2 × 5 from the item row. ReceiverCode is expected to be copied from
                // the buyer's code. The cost centre name is expected to be stored as id 1.
                Assert.Equal("206033754:first:10.0:1", demo.Scalar("SELECT ReceiverCode || ':' || DocumentComment || ':' || Amount || ':' || OA_CostCentreID FROM OA_Transactions WHERE OA_TransactionsID=" + proID));
                // The expected VAT 1.53 equals 10 × 18 / 118 rounded to two places, which is the
                // share of the 10 that the 18% rate covers.
                Assert.Equal("00001:2.0:10.0:18.0:1.53", demo.Scalar("SELECT ItemCode || ':' || Quantity || ':' || Amount || ':' || VATRate || ':' || VAT FROM OA_ManagerialEntries WHERE OA_TransactionsID=" + proID));
                // A second object reads the saved invoice, so the check covers what was stored and
                // not the first object's memory.
                ProformaInvoices again = new ProformaInvoices();
                Assert.True(again.Get(proID, db), Errors(db));
                Assert.Equal("206033754", again.ReceiverCode);
                Assert.Equal(1, again.GetDataTableItems().Rows.Count);
                again.DocumentComment = "second";
                Assert.True(again.Update(), Errors(db));
                Assert.Equal("second", demo.Scalar("SELECT DocumentComment FROM OA_Transactions WHERE OA_TransactionsID=" + proID));
                // Updating only the comment still leaves exactly one item line, so the save does
                // not duplicate the entries.
                Assert.Equal(1L, Count(demo, "SELECT COUNT(*) FROM OA_ManagerialEntries WHERE OA_TransactionsID=" + proID));
                Assert.Equal(1, pro.GetDataTable(db).Rows.Count);
                // With id 0 the check finds the stored number 1. With the invoice's own id it
                // skips that row, so saving an edit does not clash with itself.
                Assert.True(pro.AlreadyExistsNumericDocumentNumber(0, DateTime.Now, 1));
                Assert.False(pro.AlreadyExistsNumericDocumentNumber(proID, DateTime.Now, 1));
                ProformaInvoices copy = new ProformaInvoices();
                // Duplicate loads the stored invoice as a new one and takes the next free number,
                // 2.
                Assert.True(copy.Duplicate(db, proID), Errors(db));
                Assert.Equal(2, copy.DocumentNumber);
                Assert.True(copy.Update(), Errors(db));
                // The copy keeps the amount 10 and item 00001 of the source.
                Assert.Equal("2:10.0:00001", demo.Scalar("SELECT t.NumericDocumentNumber || ':' || t.Amount || ':' || m.ItemCode FROM OA_Transactions t JOIN OA_ManagerialEntries m ON m.OA_TransactionsID=t.OA_TransactionsID WHERE t.OA_TransactionsID=" + copy.ID));
                Assert.True(new ProformaInvoices().Delete(proID, db), Errors(db));
                // Only the copy is left after deleting the original, and its item lines go with
                // it.
                Assert.Equal(1L, Count(demo, "SELECT COUNT(*) FROM OA_Transactions"));
                Assert.Equal(0L, Count(demo, "SELECT COUNT(*) FROM OA_ManagerialEntries WHERE OA_TransactionsID=" + proID));

                // Orders from buyers and to suppliers: new ones are prepared, the licence refuses
                // the save and the delete, a stored one reads back.
                OrdersFromByuers ofb = new OrdersFromByuers();
                Assert.True(ofb.AddNew(db), Errors(db));
                ofb.BuyerID = buyer;
                AddItemRow(ofb.GetDataTableItems(), item, 2, 5);
                Assert.False(ofb.Update());
                Assert.True(HasError(db, 51214), Errors(db));
                // The order is written straight into the file so that Get can be tested even
                // though Update refuses to write it.
                int ofbID = OrderRow(demo, "7C1CFD45-8B15-4D7B-9752-4B11CE5CA7B3", item);
                Assert.True(ofb.Get(ofbID, db), Errors(db));
                Assert.Equal("stored", ofb.DocumentComment);
                // The items table shows a Code column filled from the item id.
                Assert.Equal("00001", ofb.GetDataTableItems().Rows[0]["Code"]);
                // Only the column layout is checked; no stored row carries the code RS-1.
                Assert.True(ofb.GetDataTableByRSItemCode("RS-1", db).Columns.Contains("Item code"), Errors(db));
                // Delete is refused too, so the stored row stays.
                Assert.False(ofb.Delete(ofbID, db));

                OrdersToSupplyers ots = new OrdersToSupplyers();
                Assert.True(ots.AddNew(db), Errors(db));
                ots.SupplierID = buyer;
                AddItemRow(ots.GetDataTableItems(), item, 2, 5);
                Assert.False(ots.Update());
                int otsID = OrderRow(demo, "BCF7EFDB-4A3A-44AC-8387-738F9C3A86F9", item);
                Assert.True(ots.Get(otsID, db), Errors(db));
                Assert.Equal("stored", ots.DocumentComment);
                // Amount 30 is the stored row's value: 3 × 10.
                Assert.Equal(30, ots.Amount);
                // Sets the supplier and the supplier's item code directly, so that the lookup on
                // the next line has a row to find.
                demo.Scalar("UPDATE OA_Transactions SET SupplierID=" + buyer + " WHERE OA_TransactionsID=" + otsID + "; UPDATE OA_ManagerialEntries SET ItemCode='S-1' WHERE OA_TransactionsID=" + otsID);
                // Looking up by supplier and supplier item code returns this program's own item
                // code under "Item code".
                Assert.Equal("00001", new OrdersToSupplyers().GetDataTableBySupplierIDAndItemCode(buyer, "S-1", db).Rows[0]["Item code"]);
                Assert.False(ots.Delete(otsID, db));
                // Three rows remain: the proforma copy and the two stored orders. Both deletes
                // were refused.
                Assert.Equal(3L, Count(demo, "SELECT COUNT(*) FROM OA_Transactions"));
            }
        }

        [Fact]
        public void WithoutLicenceOrderListsAreEmptyAndAProformaPriceTypeIsRefused()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                int item = NewItem(db, "00001");
                OrderRow(demo, "7C1CFD45-8B15-4D7B-9752-4B11CE5CA7B3", item);
                OrderRow(demo, "BCF7EFDB-4A3A-44AC-8387-738F9C3A86F9", item);
                // Both lists come back empty even though an order row of each type is stored.
                Assert.Equal(0, new OrdersFromByuers().GetDataTable(db).Rows.Count);
                Assert.Equal(0, new OrdersToSupplyers().GetDataTable(db).Rows.Count);
                Assert.True(HasError(db, 51214), Errors(db));
                // Clearing the errors here makes the empty-error check further down depend only on
                // the calls after this point.
                db.ErrorDataTable.Clear();

                // A price type inserted directly, so that setting its id can resolve a
                // description.
                demo.Scalar("INSERT INTO OA_SalePriceTypes (OA_SalePriceTypesID,Description) VALUES (1,'Retail')");
                ProformaInvoices pro = new ProformaInvoices();
                Assert.True(pro.AddNew(db), Errors(db));
                pro.OA_SalePriceTypesID = 1;
                // Setting OA_SalePriceTypesID fills SalePriceType from the stored description.
                Assert.Equal("Retail", pro.SalePriceType);
                AddItemRow(pro.GetDataTableItems(), item, 1, 5);
                // Preparing the invoice with a price type records no error; only the save below is
                // refused.
                Assert.Equal("", Errors(db));
                Assert.False(pro.Update());
                Assert.True(HasError(db, 51214), Errors(db));
                // Only the two order rows exist, so the refused invoice wrote nothing.
                Assert.Equal(2L, Count(demo, "SELECT COUNT(*) FROM OA_Transactions"));
            }
        }

        [Fact]
        public void EvaluationCopyRefusesTheTransactionAfterTwoHundred()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                // The recursive CTE counts from 1 to 199 and inserts one bare transaction per
                // step. The proforma saved below becomes the 200th.
                demo.Scalar("WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i+1 FROM n WHERE i<199) INSERT INTO OA_Transactions (TransactionDate,IsStartBalance) SELECT '2026-01-01 00:00:00',0 FROM n");
                ProformaInvoices pro = new ProformaInvoices();
                Assert.True(pro.AddNew(db), Errors(db));
                Assert.True(pro.Update(), Errors(db));
                // After being reloaded, the 200th transaction can still be updated.
                Assert.True(pro.Get(pro.ID, db), Errors(db));
                pro.DocumentComment = "the 200th may still be edited";
                Assert.True(pro.Update(), Errors(db));
                Assert.True(pro.AddNew(db), Errors(db));
                // A further new document is refused with error 51205, and the count stays at 200.
                Assert.False(pro.Update());
                Assert.True(HasError(db, 51205), Errors(db));
                Assert.Equal(200L, Count(demo, "SELECT COUNT(*) FROM OA_Transactions"));
            }
        }

        // Material into stock through an accept operation, as Form1's supply operation does it.
        static void Receive(DataBase db, int itemID, double quantity, double price)
        {
            // Creates the party whose code is used as the seller below. Calling Receive more than
            // once per database would repeat this.
            Buyer(db);
            AcceptOperation op = new AcceptOperation();
            op.AddNew(db);
            op.SellerCode = "206033754";
            op.DocumentDate = DateTime.Now;
            DataTable items = op.GetDataTableItems();
            // Rows.Add() with no values adds an empty row, which is then filled by index 0.
            items.Rows.Add();
            items.Rows[0]["OA_ItemsID"] = itemID;
            items.Rows[0]["Quantity"] = quantity;
            items.Rows[0]["Price"] = price;
            // Entries are created before Update, so the save stores them with the operation.
            Assert.True(op.CreateTransactionEntries(), Errors(db));
            Assert.True(op.Update(), Errors(db));
        }

        [Fact]
        public void CreateTransactionPostsTheMaterialsAndTheProductOfAStoredExecution()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                int product = NewItem(db, "00001");
                int material = NewItem(db, "00002");
                Receive(db, material, 10, 2);
                // A leaf account 8110 inserted directly and used as the work-in-process account of
                // the order below.
                long wip = Convert.ToInt64(demo.Scalar("INSERT INTO OA_Accounts (Account,Name,ParentID,Level,Leaf,Type,Category,WriteOffMethod,Close,Nonbalance,EnableMinusStockBalance) VALUES ('8110','Work in process',0,0,1,0,0,0,0,0,0); SELECT last_insert_rowid()"));
                // The order points at account 8110, and its execution transaction links to it
                // through OA_ManufacturingExecutionOrderID.
                long order = Convert.ToInt64(demo.Scalar("INSERT INTO OA_ManufacturingExecutionOrder (Date,NumericDocumentNumber,OA_AccountsID,RedistributeTotalCost) VALUES ('2026-02-01 00:00:00',1," + wip + ",0); SELECT last_insert_rowid()"));
                // The execution is dated a day after the accept operation and has HasEntries 0. It
                // produces quantity 1 of the product, in stock unit 1 and cost centre 1.
                long exec = Convert.ToInt64(demo.Scalar("INSERT INTO OA_Transactions (OA_TransactionTypesID,TransactionDate,IsStartBalance,Delay,HasEntries,OA_ItemsID,OA_StockUnitsID,Quantity,OA_CostCentreID,OA_ManufacturingExecutionOrderID) " +
                    "SELECT OA_TransactionTypesID,'" + DateTime.Now.AddDays(1).ToString("yyyy-MM-dd") + " 00:00:00',0,0,0," + product + ",1,1,1," + order + " FROM OA_TransactionTypes WHERE GUID='B5D522B1-79EE-432C-BAB3-FA42A677128E'; SELECT last_insert_rowid()"));
                // One material line: 3 units of material per product, for the one product being
                // made.
                demo.Scalar("INSERT INTO OA_ManagerialEntries (OA_TransactionsID,SequenceNumber,OA_ItemsID,OA_StockUnitsID,Quantity,QuantityForOneProduct,OA_CostCentreID) VALUES (" + exec + ",1," + material + ",1,3,3,1)");

                // CreateTransaction is given the order id, not the execution id, and writes the
                // entries onto the execution transaction.
                Assert.True(new ManufacturingExecution().CreateTransaction((int)order, db), Errors(db));
                // Materials leave stock at their cost (3 x 1.695 after the 18% VAT of the accept
                // operation) into work in process, and the product takes that cost out of it.
                Assert.Equal("8110:5.085:0.0 1610 2:-5.085:-3.0 8110:-5.085:0.0 1610 1:5.085:1.0", demo.Scalar("SELECT group_concat(a.Account || ':' || e.Amount || ':' || e.Quantity, ' ') FROM (SELECT * FROM OA_Entries WHERE OA_TransactionsID=" + exec + " ORDER BY SequenceNumber) e JOIN OA_Accounts a ON a.OA_AccountsID=e.OA_AccountsID"));

                // A posted execution is read back but no longer changed; clearing the order's
                // entries opens it again.
                ManufacturingExecution done = new ManufacturingExecution();
                Assert.True(done.Get((int)exec, db), Errors(db));
                Assert.True(done.HasEntries);
                Assert.Equal("00001", done.Code);
                // Once entries exist the setter keeps the old value 1 and records error 51186.
                done.ProducedQuantity = 5;
                Assert.Equal(1, done.ProducedQuantity);
                Assert.True(HasError(db, 51186), Errors(db));
                // Clears by order id. Afterwards no entries remain and HasEntries is stored as
                // false.
                Assert.True(done.ClearExecutionOrderEntries((int)order, db), Errors(db));
                Assert.Equal(0L, Count(demo, "SELECT COUNT(*) FROM OA_Entries WHERE OA_TransactionsID=" + exec));
                Assert.False(Convert.ToBoolean(demo.Scalar("SELECT HasEntries FROM OA_Transactions WHERE OA_TransactionsID=" + exec)));
            }
        }

        [Fact]
        public void ManufacturingListAddNewGetAndLicenceRefusal()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                int product = NewItem(db, "00001");
                int material = NewItem(db, "00002");

                ManufacturingExecutionOrder order = new ManufacturingExecutionOrder();
                Assert.Equal(0, order.GetDataTable(db).Rows.Count);
                Assert.True(order.AddNew(db), Errors(db));
                Assert.Equal(1, order.DocumentNumber);
                order.WorkInProcess_Account = "1610";
                Assert.False(order.Update());
                Assert.True(HasError(db, 51228), Errors(db));
                // Stored with account id 3, which the read-back below expects to show as 1610.
                int orderID = (int)Convert.ToInt64(demo.Scalar("INSERT INTO OA_ManufacturingExecutionOrder (Date,NumericDocumentNumber,OA_AccountsID,RedistributeTotalCost,Comment) VALUES ('2026-02-01 00:00:00',4,3,0,'stored'); SELECT last_insert_rowid()"));
                Assert.True(order.Get(orderID, db), Errors(db));
                Assert.Equal("4:1610:stored", order.DocumentNumber + ":" + order.WorkInProcess_Account + ":" + order.Comment);
                Assert.Equal(1, order.GetDataTable(db).Rows.Count);
                // A date in the stored order's year finds number 4, and a date a year earlier does
                // not, so the uniqueness check depends on the date given.
                Assert.True(order.AlreadyExistsNumericDocumentNumber(0, new DateTime(2026, 7, 1), 4));
                Assert.False(order.AlreadyExistsNumericDocumentNumber(orderID, new DateTime(2026, 7, 1), 4));
                Assert.False(order.AlreadyExistsNumericDocumentNumber(0, new DateTime(2025, 7, 1), 4));
                Assert.False(order.Delete(orderID, db));

                CostDriver driver = new CostDriver();
                Assert.Equal(0, driver.GetDataTable(db).Rows.Count);
                Assert.True(driver.AddNew(db), Errors(db));
                driver.OA_ItemsID = material;
                // GetDataTableCostDriverProducts is called again on each line. The row survives
                // between calls, so the same table comes back each time.
                driver.GetDataTableCostDriverProducts().Rows.Add(driver.GetDataTableCostDriverProducts().NewRow());
                driver.GetDataTableCostDriverProducts().Rows[0]["OA_ItemsID"] = product;
                // Setting the product id fills its Code in the row.
                Assert.Equal("00001", driver.GetDataTableCostDriverProducts().Rows[0]["Code"]);
                Assert.False(driver.Update());
                // Stored directly because Update was refused, so that Get and Delete have a row to
                // work on.
                int driverID = (int)Convert.ToInt64(demo.Scalar("INSERT INTO OA_CostDriver (OA_ItemsID,Description) VALUES (" + material + ",'hours'); SELECT last_insert_rowid()"));
                Assert.True(driver.Get(driverID, db), Errors(db));
                Assert.Equal("hours", driver.Description);
                Assert.False(driver.Delete(driverID, db));

                ManufacturingDesign design = new ManufacturingDesign();
                Assert.Equal(0, design.GetDataTable(db).Rows.Count);
                Assert.True(design.AddNew(db), Errors(db));
                design.OA_ItemsID = product;
                // Setting OA_ItemsID fills the design's Code from the item.
                Assert.Equal("00001", design.Code);
                DataTable bom = design.GetDataTableManufacturingDesignBOM();
                bom.Rows.Add(bom.NewRow());
                bom.Rows[0]["OA_ItemsID"] = material;
                // Setting the material id in a BOM row fills its name.
                Assert.Equal("Item 00002", bom.Rows[0]["Material name"]);
                Assert.False(design.Update());
                int designID = (int)Convert.ToInt64(demo.Scalar("INSERT INTO OA_ManufacturingDesign (OA_ItemsID,OA_StockUnitsID,Quantity,Comment) VALUES (" + product + ",1,2,'stored'); SELECT last_insert_rowid()"));
                // One BOM line of 5 units of material, linked to the cost driver stored above.
                demo.Scalar("INSERT INTO OA_ManufacturingDesignBOM (OA_ManufacturingDesignID,SequenceNumber,OA_ItemsID,OA_StockUnitsID,Quantity,OA_CostDriverID) VALUES (" + designID + ",1," + material + ",1,5," + driverID + ")");
                Assert.True(design.Get(designID, db), Errors(db));
                Assert.Equal(2, design.Quantity);
                // The BOM row shows the linked cost driver's description.
                Assert.Equal("hours", design.GetDataTableManufacturingDesignBOM().Rows[0]["Cost driver"]);
                Assert.False(design.Delete(designID, db));

                // An execution of the stored order takes the product and materials of the design.
                ManufacturingExecution exec = new ManufacturingExecution();
                Assert.Equal(0, exec.GetDataTable(db).Rows.Count);
                // The execution takes the product and the quantity 2 from the design, and the
                // work-in-process account 1610 from the stored order.
                Assert.True(exec.AddNew(db, orderID, 0, designID), Errors(db));
                Assert.Equal("00001:2:1610", exec.Code + ":" + exec.ProducedQuantity + ":" + exec.WorkInProcess_Account);
                Assert.Equal(1, exec.GetDataTableManufacturingExecutionBOM().Rows.Count);
                Assert.False(exec.Update());
                // The refused save left no transaction.
                Assert.Equal(0L, Count(demo, "SELECT COUNT(*) FROM OA_Transactions"));
                DataTable costs = exec.GetDataTableMaterialCosts(db);
                // The material cost table has its columns even when it holds no rows.
                Assert.True(costs.Columns.Contains("Code") && costs.Rows.Count == 0, Errors(db));
                // Without an order of its own an execution would create one, which the licence refuses.
                Assert.False(new ManufacturingExecution().AddNew(db, 0));
                // Still only the stored order, so the refused AddNew created none.
                Assert.Equal(1L, Count(demo, "SELECT COUNT(*) FROM OA_ManufacturingExecutionOrder"));
            }
        }
    }
}

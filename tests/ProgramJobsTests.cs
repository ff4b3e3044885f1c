// The program: the window, and Form1's calls for the cash transaction and the supply
// operation against a fresh demo database.
using System;
using System.Data;
using System.Windows.Forms;
using OA_BusinessObject;
using Xunit;
using static OA.Tests.DemoDatabase;

namespace OA.Tests
{
    public class ProgramJobsTests
    {
        [Fact]
        public void WindowOpensWithItsTwoButtons()
        {
            // The form is disposed at the end of the using block.
            using (Form form = new UsingOABusinessObject.Form1())
            {
                form.Show();
                // The asserts depend on the control order: the supply button is Controls[0] and
                // the cash button is Controls[1].
                Assert.Equal(new[] { "Create supply managerial operation", "Create cash transaction" },
                    new[] { form.Controls[0].Text, form.Controls[1].Text });
            }
        }

        static int CashTransaction(DataBase db)
        {
            Transaction t = new Transaction();
            // After AddNew the entry table already has a first row, so Rows[0] is filled without
            // adding one.
            t.AddNew(db, true);
            t.TransactionDate = DateTime.Now;
            // The first row gets an account but no amount. The stored entries checked later show
            // it posted as the balancing debit of 50.
            t.EntriesListView.Rows[0]["Account"] = "1110";
            t.EntriesListView.Rows.Add(t.EntriesListView.NewRow());
            t.EntriesListView.Rows[1]["Account"] = "1210";
            t.EntriesListView.Rows[1]["Credit amount"] = 50;
            Assert.True(t.Update(true, true), Errors(db));
            return t.ID;
        }

        [Fact]
        public void CashTransactionPostsDebit1110Credit1210()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                int first = CashTransaction(db);
                int second = CashTransaction(db);
                // Each call stores a new transaction with a higher id.
                Assert.True(second > first);
                Assert.Equal(2L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_Transactions")));
                // A debit is stored as a positive amount and a credit as a negative one: 1110 +50
                // and 1210 −50.
                Assert.Equal("1110:50.0,1210:-50.0", demo.Scalar("SELECT group_concat(a.Account || ':' || e.Amount) FROM (SELECT * FROM OA_Entries WHERE OA_TransactionsID=" + first + " ORDER BY SequenceNumber) e JOIN OA_Accounts a ON a.OA_AccountsID=e.OA_AccountsID"));
            }
        }
    

        static int SupplyOperation(DataBase db)
        {
            AcceptOperation op = new AcceptOperation();
            DebitorCreditor dc = new DebitorCreditor();
            Item item = new Item();
            // Get by code fails when the party is missing. Only then is it created, so a second
            // call reuses the same row.
            if (!dc.Get("206033754", db))
            {
                dc.AddNew(db);
                dc.Code = "206033754";
                dc.Name = "New organization";
                Assert.True(dc.Update(), Errors(db));
            }
            if (!item.GetByCode("00001", db))
            {
                item.AddNew(db);
                item.Code = "00001";
                item.Name = "New item";
                item.RegisterParentAccount = "1610";
                Assert.True(item.Update(), Errors(db));
            }
            if (!item.GetByCode("00002", db))
            {
                item.AddNew(db);
                item.Code = "00002";
                item.Name = "Second item";
                item.RegisterParentAccount = "1610";
                Assert.True(item.Update(), Errors(db));
            }
            // After either branch, item holds 00002, because the last GetByCode or Update touched
            // that item.
            int SecondItemID = item.ID;
            op.AddNew(db);
            op.SellerCode = "206033754";
            op.DocumentDate = DateTime.Now;
            DataTable items = op.GetDataTableItems();
            items.Rows.Add();
            // The first line gives only the item code and quantity, with no price. Its amount is
            // therefore 0, as the later check shows.
            items.Rows[items.Rows.Count - 1]["Code"] = "00001";
            items.Rows[items.Rows.Count - 1]["Quantity"] = 10;
            items.Rows.Add();
            // The second line is found by id and carries a price of 2 at 18% VAT, so its amount is
            // 10 × 2 = 20.
            items.Rows[items.Rows.Count - 1]["OA_ItemsID"] = SecondItemID;
            items.Rows[items.Rows.Count - 1]["Quantity"] = 10;
            items.Rows[items.Rows.Count - 1]["Price"] = 2;
            items.Rows[items.Rows.Count - 1]["VATRate"] = 18;
            Assert.True(op.CreateTransactionEntries(), Errors(db));
            Assert.True(op.Update(), Errors(db));
            return op.ID;
        }

        [Fact]
        public void SupplyOperationCreatesPartiesItemsAndEntries()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                int first = SupplyOperation(db);
                int second = SupplyOperation(db);
                Assert.True(second > first);
                // Two calls still leave one party and two items, since the lookups reuse the
                // existing rows.
                Assert.Equal(1L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_DebitorCreditor WHERE Code='206033754'")));
                Assert.Equal(2L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_Items WHERE Code IN ('00001','00002')")));
                Assert.Equal("00001:10.0:0.0,00002:10.0:20.0", demo.Scalar("SELECT group_concat(i.Code || ':' || m.Quantity || ':' || m.Amount) FROM (SELECT * FROM OA_ManagerialEntries WHERE OA_TransactionsID=" + second + " ORDER BY SequenceNumber) m JOIN OA_Items i ON i.OA_ItemsID=m.OA_ItemsID"));
                // The 20 credited to 3110 is split into 16.95 of stock on 1610 for item 2 and 3.05
                // on 3340. The 3.05 equals 20 × 18 / 118 rounded. Item 1 posts 0.
                Assert.Equal("3110 1:-20.0,1610 1:0.0,1610 2:16.95,3340:3.05", demo.Scalar("SELECT group_concat(a.Account || ':' || e.Amount) FROM (SELECT * FROM OA_Entries WHERE OA_TransactionsID=" + second + " ORDER BY SequenceNumber) e JOIN OA_Accounts a ON a.OA_AccountsID=e.OA_AccountsID"));
            }
        }

        [Fact]
        public void RefusedLoginAndMissingDatabaseShowTheError()
        {
            DataBase db = new DataBase();
            // A path to a file that does not exist fails to connect and records error 51105 as the
            // first row.
            Assert.False(db.DatabaseConnection(DemoDatabase.Path_ + ".missing", "sa", "", false, true, 0x0FFB, 0, false, false, ""));
            Assert.Equal("51105", db.ErrorDataTable.Rows[0]["ErrorNumber"].ToString());
            using (var demo = new DemoDatabase())
            {
                db = new DataBase();
                Assert.False(db.DatabaseConnection(DemoDatabase.Path_, "sa", "wrong", false, true, 0x0FFB, 0, false, false, ""));
                // A wrong password also fails, and the check asks only that some error number or
                // description was recorded.
                Assert.NotEqual("", db.ErrorDataTable.Rows[0]["ErrorNumber"].ToString() + db.ErrorDataTable.Rows[0]["Description"]);
            }
        }
    }
}

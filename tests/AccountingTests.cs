// Accounts, transactions and accounting reports against a fresh demo database:
// each class through its own public methods, as the program would call them.
using System;
using System.Data;
using OA_BusinessObject;
using Xunit;
using static OA.Tests.DemoDatabase;

namespace OA.Tests
{
    /// <summary>
    /// Exercises the accounting business objects end to end against a fresh demo database per test.
    /// Each test opens a DemoDatabase in a using block, takes a DataBase from Connect(), writes
    /// data through Account, Transaction, Item and the report classes, and then checks either the
    /// report tables or the stored rows read back with SQL through demo.Scalar. The private helpers
    /// build that data the same way everywhere: Post makes a two-entry transaction, ItemBought and
    /// WriteOff drive a stock account, Period builds the date criteria that every report takes, and
    /// Row and D pick and read report cells. Refused operations return false, and the tests that
    /// check it read the last ErrorNumber row of db.ErrorDataTable. Most checks pass Errors(db) as
    /// the assertion message. Most tests post on a fixed day plus offsets, so a chosen period can
    /// include or exclude particular postings.
    /// </summary>
    public class AccountingTests
    {
        // Posts debit DebitAccount / credit CreditAccount for Amount, as Form1 does.
        static int Post(DataBase db, string DebitAccount, string CreditAccount, double Amount, DateTime Date)
        {
            // AddNew(db, true) leaves one entry row, which becomes the debit side with no amount
            // of its own. The second row is appended and carries the credit. The stored results in
            // the Transactions test show Update giving the debit the positive counterpart, for
            // example entries 50 and -50 for a 50 credit.
            Transaction t = new Transaction();
            Assert.True(t.AddNew(db, true), Errors(db));
            t.TransactionDate = Date;
            t.EntriesListView.Rows[0]["Account"] = DebitAccount;
            t.EntriesListView.Rows.Add(t.EntriesListView.NewRow());
            t.EntriesListView.Rows[1]["Account"] = CreditAccount;
            t.EntriesListView.Rows[1]["Credit amount"] = Amount;
            // Update must succeed, or the assertion fails with the error text. The ID is read only
            // after the save, so callers get the stored transaction's key.
            Assert.True(t.Update(true, true), Errors(db));
            return t.ID;
        }

        // The report criteria (DPCC) for the period From..To, balances at To.
        static DPCC Period(DateTime From, DateTime To)
        {
            DPCC p = new DPCC();
            p.ClearStruc();
            // The dates are set on the value read from Structure and then assigned back, so they
            // reach p even if the property hands out a copy.
            GalmeBex.DPCCstruct s = p.Structure;
            s.Date = To;
            // From and To bound the turnover range. Tests pick From after a posting's day when
            // that posting should count in the opening balance instead of the turnover.
            s.DiapazonStartDate = From;
            s.DiapazonEndDate = To;
            p.Structure = s;
            return p;
        }

        // The report row whose Column holds Value.
        static DataRow Row(DataTable t, string Column, object Value)
        {
            // Deleted rows are skipped because reading a field of a deleted DataRow throws.
            // Value.Equals compares boxed values, so the argument's type must match the column's.
            // An int ID matches only an Int32 column, while text labels such as Final or Start
            // match string cells.
            foreach (DataRow r in t.Rows) if (r.RowState != DataRowState.Deleted && Value.Equals(r[Column])) return r;
            // Assert.Fail throws, so the null return is never reached. It only satisfies the
            // compiler.
            Assert.Fail(Column + "=" + Value + " not in the report");
            return null;
        }

        static double D(object v) { return v is DBNull ? 0 : Convert.ToDouble(v); }

        // Item 00001 registered under 1610.
        static Item NewItem(DataBase db)
        {
            Item item = new Item();
            // The item is given code 00001 and parent account 1610. ItemBought and
            // StockReceivedAndWrittenOffInOneTransaction then look up the item's own account below
            // 1610 with GetItemAccountByParent.
            item.AddNew(db);
            item.Code = "00001";
            item.Name = "Item";
            item.RegisterParentAccount = "1610";
            Assert.True(item.Update(), Errors(db));
            return item;
        }

        // An accept operation from supplier 206033754 of one item for 20, as Form1 makes it.
        static int AcceptOperation(DataBase db, DateTime Date)
        {
            // The supplier is saved before the operation, whose SellerCode names the same code.
            // PaymentAnalize later expects exactly one account joined to an OA_DebitorCreditor
            // row.
            DebitorCreditor dc = new DebitorCreditor();
            dc.AddNew(db);
            dc.Code = "206033754";
            dc.Name = "Supplier";
            Assert.True(dc.Update(), Errors(db));
            Item item = NewItem(db);
            AcceptOperation op = new AcceptOperation();
            op.AddNew(db);
            op.SellerCode = "206033754";
            op.DocumentDate = Date;
            DataTable items = op.GetDataTableItems();
            // One items row of 10 at 2, so the operation is worth 20. The PaymentAnalize report
            // shows it as amount -20.
            items.Rows.Add();
            items.Rows[0]["OA_ItemsID"] = item.ID;
            items.Rows[0]["Quantity"] = 10;
            items.Rows[0]["Price"] = 2;
            // Entries are built from the items table before Update saves the operation. The helper
            // keeps this order.
            Assert.True(op.CreateTransactionEntries(), Errors(db));
            Assert.True(op.Update(), Errors(db));
            return op.ID;
        }

        // An item under 1610, its account (Account.GetItemAccountByParent) written off by Method,
        // 10 of it bought for 20 on Date and 10 for 30 the day after; returns the account's number.
        static string ItemBought(DataBase db, DateTime Date, AccountWriteOffMethodENUM Method = AccountWriteOffMethodENUM.FIFO)
        {
            Item item = NewItem(db);
            Account a = new Account();
            // GetItemAccountByParent returns the item's account number under 1610, and Get loads
            // that account. The OA_ItemsID check confirms that the loaded account is the item's
            // own, not the parent.
            Assert.True(a.Get(a.GetItemAccountByParent("1610", item.ID, db, true), db), Errors(db));
            Assert.Equal(item.ID, a.OA_ItemsID);
            // The write-off method is stored before any stock arrives, so both purchases and any
            // later write-off are costed by it.
            a.AccountWriteOffMethodInt = (int)Method;
            Assert.True(a.Update(), Errors(db));
            // Two purchases. With i=0, 10 units are debited against a 3110 credit of 20 on Date.
            // With i=1, another 10 units are bought for 30 on Date+1. The account then holds 20
            // units costing 50, bought at 2 and then at 3 per unit. The debit row carries only a
            // quantity and takes its amount from the credit.
            for (int i = 0; i < 2; i++)
            {
                Transaction t = new Transaction();
                Assert.True(t.AddNew(db, true), Errors(db));
                t.TransactionDate = Date.AddDays(i);
                t.EntriesListView.Rows[0]["Account"] = a.AccountNumber;
                t.EntriesListView.Rows[0]["Debit quantity"] = 10;
                t.EntriesListView.Rows.Add(t.EntriesListView.NewRow());
                t.EntriesListView.Rows[1]["Account"] = "3110";
                t.EntriesListView.Rows[1]["Credit amount"] = 20 + 10 * i;
                Assert.True(t.Update(true, true), Errors(db));
            }
            return a.AccountNumber;
        }

        // A write-off of Quantity from the item account onto 3340, not yet saved.
        static Transaction WriteOff(DataBase db, string ItemAccount, double Quantity, DateTime Date)
        {
            // The credit row gets a quantity and no amount. Update works out the cost by the
            // account's write-off method, as StockEntriesWrittenOff checks. The transaction is
            // returned unsaved so that the caller can assert on Update either way.
            Transaction t = new Transaction();
            Assert.True(t.AddNew(db, true), Errors(db));
            t.TransactionDate = Date;
            t.EntriesListView.Rows[0]["Account"] = "3340";
            t.EntriesListView.Rows.Add(t.EntriesListView.NewRow());
            t.EntriesListView.Rows[1]["Account"] = ItemAccount;
            t.EntriesListView.Rows[1]["Credit quantity"] = Quantity;
            return t;
        }

        /// <summary>
        /// A sub account is opened under 1110, read back by its generated number, renamed and
        /// deleted by ID. Each step is checked in OA_Accounts directly. The demo chart is expected
        /// to hold at least five accounts to begin with.
        /// </summary>
        [Fact]
        public void Accounts()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                Account a = new Account();
                DataTable list = a.GetDataTable(db);
                Assert.True(list.Rows.Count >= 5, Errors(db));

                // 1110 has no entries in a fresh database, so a sub account may be opened under
                // it. AccountTreeRules shows the same call refused on Update once 1110 has a
                // posting.
                Assert.True(a.AddNew("1110", db, AccountCategoryENUM.Financial, ""), Errors(db));
                a.AccountName = "Petty cash";
                Assert.True(a.Update(), Errors(db));
                int id = a.ID;
                Assert.Equal("Petty cash", demo.Scalar("SELECT Name FROM OA_Accounts WHERE OA_AccountsID=" + id));
                string number = a.AccountNumber;

                Account b = new Account();
                // Get by the generated number must find the row saved through a.
                // ParentAccountNumber comes back as the number given to AddNew.
                Assert.True(b.Get(number, db), Errors(db));
                Assert.Equal(id, b.ID);
                Assert.Equal("1110", b.ParentAccountNumber);
                b.AccountName = "Petty cash 2";
                Assert.True(b.Update(), Errors(db));
                Assert.Equal("Petty cash 2", demo.Scalar("SELECT Name FROM OA_Accounts WHERE OA_AccountsID=" + id));

                // Delete by ID on a new Account object. The count of 0 shows that the row itself
                // is gone from OA_Accounts.
                Assert.True(new Account().Delete(id, db), Errors(db));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_Accounts WHERE OA_AccountsID=" + id)));
            }
        }

        /// <summary>
        /// One account is checked through three reports over a period that starts after its first
        /// posting, and then again with two currencies in the filter.
        /// </summary>
        [Fact]
        public void AccountBalancesAndStatements()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                DateTime day = new DateTime(2026, 3, 10);
                // On the day, 1110 is debited 50 from 1210. Three days later 20 goes back to 1210.
                // With the period running from day+2 to day+5, the first posting falls before it,
                // so 1110 opens at 50, turns 20 on credit and closes at 30.
                Post(db, "1110", "1210", 50, day);
                Post(db, "1210", "1110", 20, day.AddDays(3));
                // the opening balance (the day before the period) has to fall after the first
                // transaction's day (Tools.CheckStartDate)
                DPCC period = Period(day.AddDays(2), day.AddDays(5));

                // The bracketed filter limits the balances to account 1110, which gives one row
                // with the closing debit balance of 30.
                DataTable balances = new AccountBalances().GetDataTable(db, period, 0, 0, "[Account]=N'1110'");
                Assert.True(balances.Rows.Count == 1, Errors(db));
                Assert.Equal(30.0, D(balances.Rows[0]["Debit balance"]));

                // Three rows are expected: Start with a debit balance of 50, one row for the
                // correspondent 1210 with a credit of 20, and Final with 0 debit, 20 credit and a
                // debit balance of 30.
                DataTable statement = new AccountStatement().GetDataTable(db, period, "1110");
                Assert.True(statement.Rows.Count == 3, Errors(db));
                Assert.Equal(50.0, D(Row(statement, "Correspondent account", "Start")["Debit balance"]));
                Assert.Equal(20.0, D(Row(statement, "Correspondent account", "1210")["Credit amount"]));
                DataRow final = Row(statement, "Correspondent account", "Final");
                Assert.Equal(new[] { 0.0, 20.0, 30.0 }, new[] { D(final["Debit amount"]), D(final["Credit amount"]), D(final["Debit balance"]) });

                // Seen from 1210, the same postings give a credit balance of 30: credited 50
                // before the period and debited 20 inside it.
                DataTable detailed = new AccountStatementDetailed().GetDataTable(db, period, "1210");
                Assert.True(detailed.Rows.Count == 3, Errors(db));
                Assert.Equal(30.0, D(Row(detailed, "Correspondent account", "Final")["Credit balance"]));

                // Two currencies picked in the filter.
                GalmeBex.DPCCstruct s = period.Structure;
                // Post sets no currency, yet with two currency IDs in the filter both statements
                // must still return the same three rows.
                s.CurrenciesIDs = "1,2";
                period.Structure = s;
                Assert.True(new AccountStatement().GetDataTable(db, period, "1110").Rows.Count == 3, Errors(db));
                Assert.True(new AccountStatementDetailed().GetDataTable(db, period, "1210").Rows.Count == 3, Errors(db));
            }
        }

        [Fact]
        public void Transactions()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                DateTime day = new DateTime(2026, 3, 10);
                // first is posted on the day and second two days later. The list for day+1 to
                // day+5 must therefore hold only second.
                int first = Post(db, "1110", "1210", 50, day);
                int second = Post(db, "1110", "1210", 70, day.AddDays(2));

                DataTable list = new Transaction().GetDataTable(db, Period(day.AddDays(1), day.AddDays(5)));
                Assert.True(list.Rows.Count == 1, Errors(db));
                Assert.Equal(second, Convert.ToInt32(list.Rows[0]["OA_TransactionsID"]));

                Transaction t = new Transaction();
                // Get loads both saved entries. Raising the credit to 80 and saving rewrites both
                // entries, which read back in SequenceNumber order as 80 and -80: the debit
                // positive and the credit negative.
                Assert.True(t.Get(second, db), Errors(db));
                Assert.Equal(2, t.EntriesListView.Rows.Count);
                t.TransactionComment = "Changed";
                t.EntriesListView.Rows[1]["Credit amount"] = 80;
                Assert.True(t.Update(true, true), Errors(db));
                Assert.Equal("Changed", demo.Scalar("SELECT Comment FROM OA_Transactions WHERE OA_TransactionsID=" + second));
                // The inner ORDER BY fixes the order of the concatenated amounts. The expected
                // text carries the .0 of the stored values.
                Assert.Equal("80.0,-80.0", demo.Scalar("SELECT group_concat(Amount) FROM (SELECT Amount FROM OA_Entries WHERE OA_TransactionsID=" + second + " ORDER BY SequenceNumber)"));

                Transaction copy = new Transaction();
                // Duplicate fills copy from first, and copy becomes a row of its own only after
                // Update. Its entries repeat first's 50 and -50 under a new ID.
                Assert.True(copy.Duplicate(db, first, false), Errors(db));
                Assert.True(copy.Update(true, true), Errors(db));
                Assert.NotEqual(first, copy.ID);
                Assert.Equal("50.0,-50.0", demo.Scalar("SELECT group_concat(Amount) FROM (SELECT Amount FROM OA_Entries WHERE OA_TransactionsID=" + copy.ID + " ORDER BY SequenceNumber)"));

                // the revenue service document numbers
                Assert.True(t.SetVAT(db, second, 5, "V-5") && t.SetWaybill(db, second, 6, "W-6") && t.SetTaxDocument(db, second, 7, "T-7"), Errors(db));
                // Each setter writes an ID and number pair onto second's row. One concatenation
                // checks all six columns at once.
                Assert.Equal("5:V-5:6:W-6:7:T-7", demo.Scalar("SELECT RS_VAT_ID || ':' || RS_VAT_Number || ':' || RS_Waybill_ID || ':' || RS_Waybill_Number || ':' || RS_TaxDocument_ID || ':' || RS_TaxDocument_Number FROM OA_Transactions WHERE OA_TransactionsID=" + second));
                // No transaction has ID 999, so SetVAT returns false.
                Assert.False(t.SetVAT(db, 999, 5, "V-5"));

                // Deleting first removes its entries as well. The two transactions left are second
                // and the copy.
                Assert.True(new Transaction().Delete(first, db), Errors(db));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_Entries WHERE OA_TransactionsID=" + first)));
                Assert.Equal(2L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_Transactions")));
            }
        }

        /// <summary>
        /// Entries, Memorial and the link objects are read over the period day+1 to day+5. A 10
        /// posting on the day lies outside that period.
        /// </summary>
        [Fact]
        public void EntriesMemorialAndLinks()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                DateTime day = new DateTime(2026, 3, 10);
                Post(db, "1110", "1210", 10, day);
                int first = Post(db, "1110", "1210", 50, day.AddDays(2));
                int second = Post(db, "1210", "1110", 20, day.AddDays(3));
                DPCC period = Period(day.AddDays(1), day.AddDays(5));

                DataTable entries = new Entries().GetDataTable(db, period, 0, "[ViewOA_Entries].[Account]=N'1110'");
                // Limited to 1110, the entries view yields first's 50 debit and second's 20
                // credit. The 10 posted on the day is not read.
                Assert.True(entries.Rows.Count == 2, Errors(db));
                Assert.Equal(new[] { 50.0, 20.0 }, new[] { D(Row(entries, "OA_TransactionsID", first)["Debit amount"]), D(Row(entries, "OA_TransactionsID", second)["Credit amount"]) });
                // a filter with OR stays inside the period: the entries of day 10 are not read
                DataTable either = new Entries().GetDataTable(db, period, 0, "[ViewOA_Entries].[Account]=N'1110' OR [ViewOA_Entries].[Account]=N'1210'");
                // Four rows are expected: the two entries of first and the two entries of second.
                // The count is appended to the message to show what was read.
                Assert.True(either.Rows.Count == 4, Errors(db) + either.Rows.Count);

                // memorial 1 on the non-main entry of the first transaction
                Transaction t = new Transaction();
                Assert.True(t.Get(first, db), Errors(db));
                // Rows[1] is first's 1210 credit entry. After the save, the Memorial report asked
                // for 1 returns one line: 1110 against 1210 for 50, with names taken from the demo
                // chart.
                t.EntriesListView.Rows[1]["Memorial"] = 1;
                Assert.True(t.Update(true, true), Errors(db));
                DataTable memorial = new Memorial().GetDataTable(db, period, 1, 0);
                Assert.True(memorial.Rows.Count == 1, Errors(db));
                Assert.Equal("1110 - Cash in national currency|1210 - Bank account in national currency|50", memorial.Rows[0]["Debit"] + "|" + memorial.Rows[0]["Credit"] + "|" + memorial.Rows[0]["Amount"]);

                // link the second transaction to the first
                TransactionLinks links = new TransactionLinks();
                // GetByID loads second's links. The row added to the related table with first's ID
                // is saved by Update as a link from second to first.
                Assert.True(links.GetByID(second, db), Errors(db));
                DataTable related = links.GetDataTableRelatedTransactions();
                DataRow r = related.NewRow();
                r["OA_TransactionsID"] = first;
                related.Rows.Add(r);
                Assert.True(links.Update(), Errors(db));
                Assert.Equal(first.ToString(), demo.Scalar("SELECT group_concat(OA_TransactionsIDLink) FROM OA_TransactionLinks WHERE OA_TransactionsID=" + second).ToString());
                // GetByID on first also succeeds, although first has no links of its own yet.
                Assert.True(new TransactionLinks().GetByID(first, db));

                // Filtered to second, the link tree has two rows: second itself, then first below
                // it at Level 1.
                DataTable tree = new TransactionsLinks().GetDataTable(db, period, 0, "[ViewOA_TransactionsLinks].[OA_TransactionsID]=" + second);
                Assert.True(tree.Rows.Count == 2, Errors(db));
                Assert.Equal(first, Convert.ToInt32(tree.Rows[1]["OA_TransactionsID"]));
                Assert.Equal(1, Convert.ToInt32(tree.Rows[1]["Level"]));

                // a link of the first transaction to itself is dropped, the other one is kept
                links = new TransactionLinks();
                Assert.True(links.GetByID(first, db), Errors(db));
                related = links.GetDataTableRelatedTransactions();
                // first's list is given both first and second. After Update the stored result for
                // first is second's ID alone.
                foreach (int id in new[] { first, second })
                {
                    r = related.NewRow();
                    r["OA_TransactionsID"] = id;
                    related.Rows.Add(r);
                }
                Assert.True(links.Update(), Errors(db));
                Assert.Equal(second.ToString(), Convert.ToString(demo.Scalar("SELECT group_concat(OA_TransactionsIDLink) FROM OA_TransactionLinks WHERE OA_TransactionsID=" + first)));
            }
        }

        [Fact]
        public void TransactionTypes()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                TransactionTypes tt = new TransactionTypes();
                // The demo database already holds some types. The count is kept so the end can
                // check that exactly one was added.
                int types = tt.GetDataTable(db).Rows.Count;
                Assert.True(types > 0, Errors(db));
                Assert.True(tt.AddNew(db), Errors(db));
                tt.Name = "Payment";
                tt.Comment = "Bank payments";
                Assert.True(tt.Update(), Errors(db));
                int id = tt.ID;
                // b finds the saved type again by its GUID rather than by its ID.
                string guid = tt.GUID;

                TransactionTypes b = new TransactionTypes();
                Assert.True(b.Get(guid, db), Errors(db));
                Assert.Equal(id, b.ID);
                b.Comment = "Changed";
                Assert.True(b.Update(), Errors(db));
                Assert.Equal("Changed", demo.Scalar("SELECT Comment FROM OA_TransactionTypes WHERE OA_TransactionTypesID=" + id));

                // a second type of the same name is refused, and transaction types are never deleted
                TransactionTypes c = new TransactionTypes();
                // c repeats the name Payment. Its Update is refused, and so is deleting the saved
                // type, so the table grows by the one type only.
                Assert.True(c.AddNew(db));
                c.Name = "Payment";
                Assert.False(c.Update());
                Assert.False(new TransactionTypes().Delete(id, db));
                Assert.Equal(types + 1, Convert.ToInt32(demo.Scalar("SELECT COUNT(*) FROM OA_TransactionTypes")));
            }
        }

        /// <summary>
        /// The same stock is used with each write-off method: 10 units at 2 on the day and 10 at 3
        /// the next day, with 12 units written off on day+2. The expected cost is the one beside
        /// each InlineData. 8 units remain, worth 50 - Cost.
        /// </summary>
        [Theory]
        [InlineData(AccountWriteOffMethodENUM.FIFO, 26.0)]      // 10 at 2 + 2 at 3
        [InlineData(AccountWriteOffMethodENUM.LIFO, 34.0)]      // 10 at 3 + 2 at 2
        [InlineData(AccountWriteOffMethodENUM.Avarage, 30.0)]   // 12 at 2.5
        public void StockEntriesWrittenOff(AccountWriteOffMethodENUM Method, double Cost)
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                DateTime day = new DateTime(2026, 3, 10);
                string itemAccount = ItemBought(db, day, Method);
                Transaction t = WriteOff(db, itemAccount, 12, day.AddDays(2));
                Assert.True(t.Update(true, true), Errors(db));
                // Cost and -Cost become text as 26 and -26 for whole values, matching CAST(... AS
                // int) in the query. The expected stock is 0 on the 3340 entry and -12 on the item
                // account.
                Assert.Equal("3340:" + Cost + ":0," + itemAccount + ":" + -Cost + ":-12", demo.Scalar("SELECT group_concat(a.Account || ':' || CAST(e.Amount AS int) || ':' || CAST(e.Stock AS int)) FROM (SELECT * FROM OA_Entries WHERE OA_TransactionsID=" + t.ID + " ORDER BY SequenceNumber) e JOIN OA_Accounts a ON a.OA_AccountsID=e.OA_AccountsID"));

                DPCC period = Period(day.AddDays(2), day.AddDays(5));
                DataTable balances = new AccountBalances().GetDataTable(db, period, 0, 0, "[Account]=N'" + itemAccount + "'");
                Assert.True(balances.Rows.Count == 1, Errors(db));
                // FIFO leaves 50 - 26 = 24 for 8 units, 3 each. LIFO leaves 16, 2 each. Average
                // leaves 20, 2.5 each.
                Assert.Equal(new[] { 50 - Cost, 8.0, (50 - Cost) / 8 }, new[] { D(balances.Rows[0]["Debit balance"]), D(balances.Rows[0]["Stock balance"]), D(balances.Rows[0]["Unit cost"]) });
                DataTable detailed = new AccountStatementDetailed().GetDataTable(db, period, itemAccount);
                // The purchases fall before the period, so the rows are Start, the write-off's
                // 3340 row and Final.
                Assert.True(detailed.Rows.Count == 3, Errors(db));
                Assert.Equal(8.0, D(Row(detailed, "Correspondent account", "Final")["Stock balance"]));
            }
        }

        [Fact]
        public void StockReceivedAndWrittenOffInOneTransaction()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                Item item = NewItem(db);
                Account a = new Account();
                // FIFO is stored before the only transaction that moves this stock.
                Assert.True(a.Get(a.GetItemAccountByParent("1610", item.ID, db, true), db), Errors(db));
                a.AccountWriteOffMethodInt = (int)AccountWriteOffMethodENUM.FIFO;
                Assert.True(a.Update(), Errors(db));
                // 10 bought for 20, then 4 of them written off onto 3340, in one transaction
                Transaction t = new Transaction();
                Assert.True(t.AddNew(db, true), Errors(db));
                t.TransactionDate = new DateTime(2026, 3, 10);
                // Rows 0 and 1 receive stock. 3110 gets no amount and is stored as -20 against the
                // item account's +20 for 10 units.
                t.EntriesListView.Rows[0]["Account"] = "3110";
                t.EntriesListView.Rows.Add(t.EntriesListView.NewRow());
                t.EntriesListView.Rows[1]["Account"] = a.AccountNumber;
                t.EntriesListView.Rows[1]["Debit quantity"] = 10;
                t.EntriesListView.Rows[1]["Debit amount"] = 20;
                t.EntriesListView.Rows.Add(t.EntriesListView.NewRow());
                // Rows 2 and 3 write off stock. The 4 units credited are costed at 2 each from the
                // 10 received earlier in the same transaction, so 3340 gets +8 and the item
                // account gets -8 with stock -4.
                t.EntriesListView.Rows[2]["Account"] = "3340";
                t.EntriesListView.Rows[2]["Main entry"] = 1;
                t.EntriesListView.Rows.Add(t.EntriesListView.NewRow());
                t.EntriesListView.Rows[3]["Account"] = a.AccountNumber;
                t.EntriesListView.Rows[3]["Credit quantity"] = 4;
                Assert.True(t.Update(true, true), Errors(db));
                // The expected text lists the entries in the order they were entered, each as
                // account, amount and stock.
                Assert.Equal("3110:-20:0," + a.AccountNumber + ":20:10,3340:8:0," + a.AccountNumber + ":-8:-4", demo.Scalar("SELECT group_concat(a.Account || ':' || CAST(e.Amount AS int) || ':' || CAST(e.Stock AS int)) FROM (SELECT * FROM OA_Entries WHERE OA_TransactionsID=" + t.ID + " ORDER BY SequenceNumber) e JOIN OA_Accounts a ON a.OA_AccountsID=e.OA_AccountsID"));
            }
        }

        [Fact]
        public void TurnoverAndJournalOrder()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                DateTime day = new DateTime(2026, 3, 10);
                // 100 is posted before the period, then 50 in and 20 out inside it. 1110 starts at
                // 100 debit, turns 50 debit and 20 credit, and ends at 130. 1210 mirrors this with
                // a 130 credit balance.
                Post(db, "1110", "1210", 100, day);
                Post(db, "1110", "1210", 50, day.AddDays(2));
                Post(db, "1210", "1110", 20, day.AddDays(3));
                DPCC period = Period(day.AddDays(1), day.AddDays(5));

                DataTable turnover = new Turnover().GetDataTable(db, period);
                DataRow cash = Row(turnover, "Account", "1110");
                Assert.Equal(new[] { 100.0, 50.0, 20.0, 130.0 }, new[] { D(cash["Start debit balance"]), D(cash["Turnover debit"]), D(cash["Turnover credit"]), D(cash["Debit balance"]) });
                Assert.Equal(130.0, D(Row(turnover, "Account", "1210")["Credit balance"]));

                GalmeBex.DPCCstruct s = period.Structure;
                // The journal is limited to currency 1. The 1210 row holds only the period's
                // movements against 1110: 50 debit and 20 credit.
                s.CurrenciesIDs = "1";
                period.Structure = s;
                DataTable journal = new JournalOrder().GetDataTable(db, period, "1110");
                DataRow bank = Row(journal, "Correspondent account", "1210");
                Assert.True(bank != null, Errors(db));
                Assert.Equal(new[] { 50.0, 20.0 }, new[] { D(bank["Debit amount"]), D(bank["Credit amount"]) });
            }
        }

        [Fact]
        public void TrialBalance()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                DateTime day = new DateTime(2026, 3, 10);
                // The balances at day+2 are 1110 = 100 - 30 = 70, 1210 = 30, and 3110 with a
                // credit of 100.
                Post(db, "1110", "3110", 100, day);
                Post(db, "1210", "1110", 30, day.AddDays(1));

                // the layout: two active lines, one passive line
                TrialBalanceActiveAccounts active = new TrialBalanceActiveAccounts();
                Assert.True(active.AddNew(db), Errors(db));
                // Account IDs 1, 2 and 4 are rows of the demo chart. The report shows them as
                // 1110, 1210 and 3110.
                active.OA_AccountsID = 1; active.Comment1 = "Cash"; active.SequenceNumber = 1;
                Assert.True(active.Update(), Errors(db));
                int cashLine = active.ID;
                Assert.True(active.AddNew(db));
                // A second line also given SequenceNumber 1 goes in first and pushes the cash line
                // to 2, as the stored 2:1,1:2 shows. Type 0 holds the active lines.
                active.OA_AccountsID = 2; active.Comment1 = "Bank"; active.SequenceNumber = 1;
                Assert.True(active.Update(), Errors(db));
                Assert.Equal("2:1,1:2", demo.Scalar("SELECT group_concat(OA_AccountsID || ':' || SequenceNumber) FROM (SELECT * FROM OA_TrialBalanceAccounts WHERE Type=0 ORDER BY SequenceNumber)"));
                TrialBalancePassiveAccounts passive = new TrialBalancePassiveAccounts();
                Assert.True(passive.AddNew(db), Errors(db));
                passive.OA_AccountsID = 4; passive.Comment1 = "Suppliers"; passive.SequenceNumber = 1;
                Assert.True(passive.Update(), Errors(db));
                Assert.Equal(2, new TrialBalanceActiveAccounts().GetDataTable(db).Rows.Count);
                Assert.Single(new TrialBalancePassiveAccounts().GetDataTable(db).Rows);

                DPCC date = Period(day.AddDays(1), day.AddDays(2));
                // Bank 30 plus cash 70 makes the active total 100, which equals the single passive
                // line's 100.
                DataTable tb = new TrialBalance().GetDataTable(db, date);
                Assert.True(tb.Rows.Count > 0, Errors(db));
                Assert.Equal(30.0, D(Row(tb, "Account1", "1210")["Balance1"]));
                Assert.Equal(70.0, D(Row(tb, "Account1", "1110")["Balance1"]));
                Assert.Equal(100.0, D(Row(tb, "Account1", "Total")["Balance1"]));
                Assert.Equal(100.0, D(Row(tb, "Account2", "Total")["Balance2"]));

                // a relation moves the bank's debit onto the cash line
                TrialBalanceAccountsRelations relation = new TrialBalanceAccountsRelations();
                Assert.True(relation.AddNew(db), Errors(db));
                // With MainAccountID 2, CorrAccountID 1 and DebitCredit 1, the 30 moved from cash
                // to bank counts on the cash line, so it shows 70 + 30 = 100.
                relation.MainAccountID = 2; relation.CorrAccountID = 1; relation.DebitCredit = 1;
                Assert.True(relation.Update(), Errors(db));
                Assert.Single(relation.GetDataTable(db).Rows);
                tb = new TrialBalance().GetDataTable(db, date);
                Assert.Equal(100.0, D(Row(tb, "Account1", "1110")["Balance1"]));
                // Select with a filter skips deleted rows, so an empty result means no current
                // 1210 line remains.
                Assert.Empty(tb.Select("Account1='1210'"));   // zero lines are left out

                TrialBalanceCategories category = new TrialBalanceCategories();
                Assert.True(category.AddNew(db), Errors(db));
                // The category's note is saved and read back by ID before the category is deleted.
                category.AccountsID1 = 1; category.AccountsID2 = 4; category.Note = "Netting";
                Assert.True(category.Update(), Errors(db));
                Assert.True(category.Get(category.ID, db), Errors(db));
                Assert.Equal("Netting", category.Note);
                Assert.True(new TrialBalanceCategories().Delete(category.ID, db), Errors(db));
                Assert.True(new TrialBalanceAccountsRelations().Delete(relation.ID, db), Errors(db));
                Assert.True(new TrialBalanceActiveAccounts().Delete(cashLine, db), Errors(db));
                Assert.Equal("2:1", demo.Scalar("SELECT group_concat(OA_AccountsID || ':' || SequenceNumber) FROM OA_TrialBalanceAccounts WHERE Type=0"));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT (SELECT COUNT(*) FROM OA_TrialBalanceCategories) + (SELECT COUNT(*) FROM OA_TrialBalanceAccountsRelations)")));
            }
        }

        [Fact]
        public void Cashflow()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                CashflowCategories category = new CashflowCategories();
                // AddNew with 0 makes a top category. The child is created under the parent's ID.
                Assert.True(category.AddNew(0, db), Errors(db));
                category.CashflowComment = "Receipts";   // the comment makes the abridgment
                Assert.True(category.Update(), Errors(db));
                int parent = category.ID;
                category = new CashflowCategories();
                Assert.True(category.AddNew(parent, db), Errors(db));
                category.CashflowComment = "Sales";
                Assert.True(category.Update(), Errors(db));
                // The expected text shows Receipts becoming {Rec} at level 0 with Leaf 0, and
                // Sales under it becoming {Rec/Sal} at level 1 with Leaf 1.
                Assert.Equal("{Rec}:0:0,{Rec/Sal}:1:1", demo.Scalar("SELECT group_concat(Abridgment || ':' || Level || ':' || Leaf) FROM OA_CashflowCategories WHERE Abridgment LIKE '{Rec%'"));
                CashflowCategories b = new CashflowCategories();
                // The child is found by its abridgment, and ParentAbridgment returns the parent's
                // abridgment.
                Assert.True(b.Get("{Rec/Sal}", db), Errors(db));
                Assert.Equal("{Rec}", b.ParentAbridgment);
                b.CashflowComment = "Sales receipts";
                Assert.True(b.Update(), Errors(db));
                Assert.Equal("Sales receipts", demo.Scalar("SELECT Comment FROM OA_CashflowCategories WHERE Abridgment='{Rec/Sal}'"));
                Assert.Equal(2, b.GetDataTable(db, 0, "[Abridgment] LIKE N'{Rec%'").Rows.Count);
                // Deleting the parent is refused while the child exists.
                Assert.False(new CashflowCategories().Delete(parent, db));   // it has a sub category

                CashflowAccounts cash = new CashflowAccounts();
                Assert.True(cash.AddNew(db), Errors(db));
                // ID 1 is 1110, as Get("1110") then confirms. With this row the report follows
                // 1110.
                cash.OA_AccountsID = 1;
                Assert.True(cash.Update(), Errors(db));
                Assert.True(new CashflowAccounts().Get("1110", db), Errors(db));
                Assert.Single(cash.GetDataTable(db).Rows);

                DateTime day = new DateTime(2026, 3, 10);
                // 100 goes into cash before the report period, so Start is 100. On day+2, 50 comes
                // in tagged {Rec/Sal} on the cash entry, and on day+3, 20 goes out with no
                // category.
                Post(db, "1110", "1210", 100, day);
                Transaction t = new Transaction();
                Assert.True(t.AddNew(db, true), Errors(db));
                t.TransactionDate = day.AddDays(2);
                t.EntriesListView.Rows[0]["Account"] = "1110";
                t.EntriesListView.Rows[0]["Cash flow"] = "{Rec/Sal}";
                t.EntriesListView.Rows.Add(t.EntriesListView.NewRow());
                t.EntriesListView.Rows[1]["Account"] = "1210";
                t.EntriesListView.Rows[1]["Credit amount"] = 50;
                Assert.True(t.Update(true, true), Errors(db));
                Post(db, "1210", "1110", 20, day.AddDays(3));

                // Final is 130, which is 100 + 50 - 20. The 50 shows on {Rec/Sal} and again on its
                // parent {Rec}, and the untagged 20 shows as No category turns.
                DataTable report = new Cashflow().GetDataTable(db, Period(day.AddDays(1), day.AddDays(5)), 1);
                Assert.True(report.Rows.Count > 0, Errors(db));
                Assert.Equal(100.0, D(Row(report, "Comment", "Start")["Total"]));
                Assert.Equal(50.0, D(Row(report, "Abridgment", "{Rec/Sal}")["Total"]));
                Assert.Equal(50.0, D(Row(report, "Abridgment", "{Rec}")["Total"]));
                Assert.Equal(-20.0, D(Row(report, "Comment", "No category turns")["Total"]));
                Assert.Equal(130.0, D(Row(report, "Comment", "Final")["Total"]));

                // Deleting with 1 leaves OA_CashFlowAccounts empty.
                Assert.True(new CashflowAccounts().Delete(1, db), Errors(db));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_CashFlowAccounts")));
            }
        }

        [Fact]
        public void PaymentAnalize()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                // This operation is dated five days before today, unlike the fixed days of the
                // other tests. The report period runs from a day before it to three days after it.
                DateTime day = DateTime.Today.AddDays(-5);
                int operation = AcceptOperation(db, day);
                string supplier = demo.Scalar("SELECT a.Account FROM OA_Accounts a JOIN OA_DebitorCreditor d ON d.OA_DebitorCreditorID=a.OA_DebitorCreditorID").ToString();
                // The payment of 15 debits the supplier's account and credits cash one day after
                // the operation.
                int payment = Post(db, supplier, "1110", 15, day.AddDays(1));

                PaymentAnalize analysis = new PaymentAnalize();
                // The payments list must hold exactly this one payment, not yet used.
                DataTable payments = analysis.GetDataTablePayments(db, 0, "1", true);
                Assert.True(payments.Rows.Count == 1, Errors(db));
                Assert.Equal(payment, Convert.ToInt32(payments.Rows[0]["OA_TransactionsID"]));

                // SetLink's result is not read. Success is shown by an empty error table and a
                // link row from the operation to the payment.
                analysis.SetLink(payment.ToString(), operation, db);
                Assert.True(db.ErrorDataTable.Rows.Count == 0, Errors(db));
                Assert.Equal(payment.ToString(), demo.Scalar("SELECT group_concat(OA_TransactionsIDLink) FROM OA_TransactionLinks WHERE OA_TransactionsID=" + operation).ToString());
                // Once linked, the same payment is flagged AlreadyUsed.
                Assert.True(Convert.ToBoolean(analysis.GetDataTablePayments(db, 0, "1", true).Rows[0]["AlreadyUsed"]));

                DataTable report = analysis.GetDataTable(db, Period(day.AddDays(-1), day.AddDays(3)));
                Assert.True(report.Rows.Count == 2, Errors(db));
                DataRow op = Row(report, "OA_TransactionsID", operation);
                // The operation row shows -20 due, 15 paid and -20 + 15 = -5 still to pay. The
                // payment row sits below it, and its ParentID equals the operation row's ID.
                Assert.Equal(new[] { -20.0, 15.0, -5.0 }, new[] { D(op["Amount"]), D(op["Paid amount"]), D(op["Amount to be paid"]) });
                Assert.Equal(D(op["ID"]), D(Row(report, "OA_TransactionsID", payment)["ParentID"]));

                // Each string gives the operation ID and then the payment ID, separated by a
                // comma. Removing this one leaves no links at all.
                analysis.DeleteLink(new[] { operation + "," + payment }, db);
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_TransactionLinks")));
            }
        }

        [Fact]
        public void AccountTreeRules()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                Post(db, "1110", "1210", 10, new DateTime(2026, 3, 10));
                // no sub account under an account that has entries
                Account a = new Account();
                // AddNew's result is not checked here. The refusal comes on Update, and the last
                // error row carries 51103.
                a.AddNew("1110", db, AccountCategoryENUM.Financial, "");
                a.AccountName = "Petty cash";
                Assert.False(a.Update());
                Assert.Equal("51103", db.ErrorDataTable.Rows[db.ErrorDataTable.Rows.Count - 1]["ErrorNumber"].ToString());
                // no delete of an account that has sub accounts
                a = new Account();
                // 3340 has no entries, so a sub account under it is accepted. Deleting 3340
                // afterwards is refused with 51014.
                Assert.True(a.AddNew("3340", db, AccountCategoryENUM.Financial, ""), Errors(db));
                a.AccountName = "VAT 18%";
                Assert.True(a.Update(), Errors(db));
                Assert.False(new Account().Delete("3340", db));
                Assert.Equal("51014", db.ErrorDataTable.Rows[db.ErrorDataTable.Rows.Count - 1]["ErrorNumber"].ToString());
                // Of the two names, only VAT 18% was saved.
                Assert.Equal(1L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_Accounts WHERE Name IN ('Petty cash','VAT 18%')")));
            }
        }

        [Fact]
        public void WriteOffBeyondStockIsRefused()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                DateTime day = new DateTime(2026, 3, 10);
                // ItemBought stocks 20 units. Writing off 21 is refused and saves nothing, so only
                // the two purchase transactions remain.
                string itemAccount = ItemBought(db, day);
                Assert.False(WriteOff(db, itemAccount, 21, day.AddDays(2)).Update(true, true));
                Assert.Equal(2L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_Transactions")));
            }
        }

        [Fact]
        public void EvaluationCopyStopsAt200Transactions()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                DateTime day = new DateTime(2026, 3, 10);
                int first = Post(db, "1110", "1210", 10, day);
                // The recursive query counts from 1 to 199 and inserts that many bare transaction
                // rows, which brings first's total to 200. Scalar is used here only to run the
                // INSERT.
                demo.Scalar("WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i+1 FROM n WHERE i<199) INSERT INTO OA_Transactions (TransactionDate,Delay,IsStartBalance) SELECT '2026-03-10 00:00:00',0,0 FROM n");
                Transaction t = new Transaction();
                Assert.True(t.AddNew(db, true));
                t.TransactionDate = day;
                t.EntriesListView.Rows[0]["Account"] = "1110";
                t.EntriesListView.Rows.Add(t.EntriesListView.NewRow());
                t.EntriesListView.Rows[1]["Account"] = "1210";
                t.EntriesListView.Rows[1]["Credit amount"] = 5;
                // Creating a transaction once 200 exist is refused, with error 51205.
                Assert.False(t.Update(true, true));
                Assert.Equal("51205", db.ErrorDataTable.Rows[db.ErrorDataTable.Rows.Count - 1]["ErrorNumber"].ToString());
                // at the limit the transactions there are can still be changed
                t = new Transaction();
                Assert.True(t.Get(first, db));
                t.TransactionComment = "Changed";
                Assert.True(t.Update(true, true), Errors(db));
                // Editing first adds no row, so the count stays at 200.
                Assert.Equal(200L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_Transactions")));
            }
        }

        [Fact]
        public void ConfirmedTransactionIsKeptUntilUnconfirmed()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                int id = Post(db, "1110", "1210", 10, new DateTime(2026, 3, 10));
                Transaction t = new Transaction();
                Assert.True(t.Get(id, db));
                // Once the confirmed flag is saved, Delete is refused with 51067.
                t.TransactionDocumentalConfirm = true;
                Assert.True(t.Update(true, true), Errors(db));
                Assert.False(new Transaction().Delete(id, db));
                Assert.Equal("51067", db.ErrorDataTable.Rows[db.ErrorDataTable.Rows.Count - 1]["ErrorNumber"].ToString());
                t = new Transaction();
                Assert.True(t.Get(id, db));
                // Clearing the flag and saving again lets Delete through, and no transactions
                // remain.
                t.TransactionDocumentalConfirm = false;
                Assert.True(t.Update(true, true), Errors(db));
                Assert.True(new Transaction().Delete(id, db), Errors(db));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_Transactions")));
            }
        }

        [Fact]
        public void UnknownTransactionTypeIsNotInTable()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                Transaction t = new Transaction();
                Assert.True(t.AddNew(db, true), Errors(db));
                // An unknown type name records 51113 as soon as the property is set, before any
                // Update.
                t.TransactionType = "No such type";
                Assert.Equal("51113", LastError(db));
                // An unknown type ID records a second 51113 and leaves OA_TransactionTypesID at 0.
                t.OA_TransactionTypesID = 999;
                Assert.Equal(2, db.ErrorDataTable.Select("ErrorNumber=51113").Length);
                Assert.Equal(0, t.OA_TransactionTypesID);
            }
        }

        [Fact]
        public void CashflowWithoutCashAccountsStillReports()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                DateTime day = new DateTime(2026, 3, 10);
                Post(db, "1110", "1210", 100, day);
                Post(db, "1110", "1210", 10, day.AddDays(2));
                // no cash flow accounts: error 51217, and the entries are then not limited by account
                DataTable report = new Cashflow().GetDataTable(db, Period(day.AddDays(1), day.AddDays(5)), 0);
                // 51217 is the first and only error row, and the report is still produced.
                Assert.Equal("51217", db.ErrorDataTable.Rows[0]["ErrorNumber"].ToString());
                Assert.True(db.ErrorDataTable.Rows.Count == 1, Errors(db));
                // With no cash accounts, both entries of the day+2 posting count: 10 debit into
                // 1110 and 10 credit from 1210. The 100 posted on the day falls before the period.
                Assert.Equal(new[] { 10.0, -10.0 }, new[] { D(Row(report, "Comment", "Debit turns")["Total"]), D(Row(report, "Comment", "Credit turns")["Total"]) });
            }
        }

        [Fact]
        public void TrialBalanceReportsNegativeBalances()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                DateTime day = new DateTime(2026, 3, 10);
                // 1110 is credited 50 while empty, so its balance is -50.
                Post(db, "1210", "1110", 50, day);   // cash (active) goes below zero
                TrialBalance tb = new TrialBalance();
                int detected = 0;
                // The handler counts its calls and sets CancelFurtherCalculations on the argument
                // it receives. One call and an empty report are expected.
                tb.NegativeBalanceDetected += (m, e) => { detected++; m.CancelFurtherCalculations = true; };
                DataTable report = tb.GetDataTable(db, Period(day.AddDays(1), day.AddDays(2)));
                Assert.Equal(1, detected);
                Assert.Equal(0, report.Rows.Count);   // the listener stopped the calculation
                // After the cancel, NegativeBalances still holds 1110 with -50.
                Assert.Equal(-50.0, D(Row(tb.NegativeBalances, "Account", "1110")["Balance"]));
            }
        }

        [Fact]
        public void TrialBalanceZeroLineMovesTheLinesBelowUp()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                DateTime day = new DateTime(2026, 3, 10);
                Post(db, "1110", "3110", 100, day);
                // on each side bank (no balance) above the line with a balance: cash, suppliers
                demo.Scalar("INSERT INTO OA_TrialBalanceAccounts (Type,SequenceNumber,OA_AccountsID,Comment1,Comment2) VALUES (0,1,2,'',''),(0,2,1,'',''),(1,1,2,'',''),(1,2,4,'','')");
                DataTable tb = new TrialBalance().GetDataTable(db, Period(day.AddDays(1), day.AddDays(2)));
                // Select() without a filter returns current rows only and leaves out deleted ones,
                // which Rows.Count would include. Three rows remain once both zero bank lines are
                // dropped and the lines below them move up.
                Assert.True(tb.Select().Length == 3, Errors(db));   // cash | suppliers, Sum | Sum, Total | Total
                Assert.Equal(100.0, D(Row(tb, "Account1", "1110")["Balance1"]));
                Assert.Equal(100.0, D(Row(tb, "Account2", "3110")["Balance2"]));
            }
        }
    }
}

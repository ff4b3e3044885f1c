// Jobs B9 (parties), B10 (cash and bank) and B11 (currencies): each class through its own public
// methods against a fresh demo database, and the rules those jobs rest on.
using System;
using System.Data;
using OA_BusinessObject;
using Xunit;

namespace OA.Tests
{
    public class PartiesCashCurrenciesTests
    {
        static DataBase Connect()
        {
            DataBase db = new DataBase();
            Assert.True(db.DatabaseConnection(DemoDatabase.Path_, "sa", "", false, true, 0x0FFB, 0, false, false, ""), "login");
            return db;
        }

        static string Errors(DataBase db)
        {
            string s = "";
            foreach (DataRow r in db.ErrorDataTable.Rows) s += r["ErrorNumber"] + " " + r["Description"] + " " + r["Comment"] + "\n";
            return s;
        }

        static string Names(DataTable t, string column)
        {
            string s = "";
            foreach (DataRow r in t.Rows) s += (s == "" ? "" : ",") + r[column];
            return s;
        }

        [Fact]
        public void B9_PlacesBanksAndGroups()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                Country country = new Country();
                Assert.True(country.AddNew(db));
                country.Name = "Georgia"; country.CountryCode = "GE"; country.NumericCode = 268;
                Assert.True(country.Update(), Errors(db));
                City city = new City();
                Assert.True(city.AddNew(db));
                city.Name = "Tbilisi"; city.CountryName = "Georgia";
                Assert.True(city.Update(), Errors(db));
                Assert.True(city.Get("Tbilisi", db), Errors(db));
                Assert.Equal("Georgia", city.CountryName);
                city.Name = "Batumi";
                Assert.True(city.Update(), Errors(db));
                Assert.Equal("Batumi", Names(city.GetDataTable(db), "Name"));

                Banks bank = new Banks();
                Assert.True(bank.AddNew(db));
                bank.Code = "BAGAGE22"; bank.Name = "Bank of Georgia";
                Assert.True(bank.Update(), Errors(db));
                Assert.True(bank.Get("BAGAGE22", db), Errors(db));
                Assert.Equal("Bank of Georgia", bank.Name);
                Assert.Equal("BAGAGE22", Names(bank.GetDataTable(db), "Code"));

                DebitorCreditorGroup group = new DebitorCreditorGroup();
                Assert.True(group.AddNew(db));
                group.Name = "Suppliers";
                Assert.True(group.Update(), Errors(db));
                Assert.True(group.Get("Suppliers", db), Errors(db));
                group.Name = "Main suppliers";
                Assert.True(group.Update(), Errors(db));
                Assert.Equal("Main suppliers", Names(group.GetDataTable(db), "Name"));

                Assert.True(city.Delete(city.ID, db), Errors(db));
                Assert.True(country.Delete("Georgia", db), Errors(db));
                Assert.True(bank.Delete(bank.ID, db), Errors(db));
                Assert.True(group.Delete(group.ID, db), Errors(db));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT (SELECT COUNT(*) FROM OA_City)+(SELECT COUNT(*) FROM OA_Country)+(SELECT COUNT(*) FROM OA_Banks)+(SELECT COUNT(*) FROM OA_DebitorCreditorGroup)")));
            }
        }

        [Fact]
        public void B10_BankTransferCodes()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                BankTransferTreasuryCodes treasury = new BankTransferTreasuryCodes();
                Assert.True(treasury.AddNew(db));
                treasury.Code = "101001000"; treasury.Name = "Income tax"; treasury.BackTaxation = true;
                Assert.True(treasury.Update(), Errors(db));
                Assert.True(treasury.Get(treasury.ID, db), Errors(db));
                Assert.True(treasury.BackTaxation);
                treasury.Name = "Personal income tax";
                Assert.True(treasury.Update(), Errors(db));
                Assert.Equal("Personal income tax", Names(treasury.GetDataTable(db), "Name"));

                BankTransfersTaxDepartCodes tax = new BankTransfersTaxDepartCodes();
                Assert.True(tax.AddNew(db));
                tax.Code = "01"; tax.Name = "Tbilisi tax office";
                Assert.True(tax.Update(), Errors(db));
                Assert.True(tax.Get(tax.ID, db), Errors(db));
                Assert.Equal("01", Names(tax.GetDataTable(db), "Code"));

                BankTransfersTransitCodes transit = new BankTransfersTransitCodes();
                Assert.True(transit.AddNew(db));
                transit.Code = "T1"; transit.Name = "Transit";
                Assert.True(transit.Update(), Errors(db));
                Assert.True(transit.Get(transit.ID, db), Errors(db));
                Assert.Equal("T1", Names(transit.GetDataTable(db), "Code"));

                Assert.True(treasury.Delete(treasury.ID, db), Errors(db));
                Assert.True(tax.Delete(tax.ID, db), Errors(db));
                Assert.True(transit.Delete(transit.ID, db), Errors(db));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT (SELECT COUNT(*) FROM OA_BankTransfersTreasuryCodes)+(SELECT COUNT(*) FROM OA_BankTransfersTaxDepartCodes)+(SELECT COUNT(*) FROM OA_BankTransfersTransitCodes)")));
            }
        }
            [Fact]
        public void B9_Parties()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                Banks bank = new Banks();
                bank.AddNew(db); bank.Code = "BAGAGE22"; bank.Name = "Bank of Georgia";
                Assert.True(bank.Update(), Errors(db));

                DebitorCreditor dc = new DebitorCreditor();
                Assert.True(dc.AddNew(db), Errors(db));
                dc.Code = "206033754"; dc.Name = "Supplier";
                DataRow account = dc.GetDataTableDebitorCreditorBankAccounts().NewRow();
                dc.GetDataTableDebitorCreditorBankAccounts().Rows.Add(account);
                account["Account"] = "GE00BG0000000001"; account["Bank code"] = "BAGAGE22";
                Assert.True(dc.Update(), Errors(db));
                Assert.True(dc.Get("206033754", db), Errors(db));
                Assert.Equal("Bank of Georgia", dc.GetDataTableDebitorCreditorBankAccounts().Rows[0]["Bank name"]);
                dc.Name = "Main supplier";
                Assert.True(dc.Update(), Errors(db));
                Assert.Equal("Main supplier", Names(dc.GetDataTable(db), "Name"));

                Organization org = new Organization();
                Assert.True(org.AddNew(db), Errors(db));
                org.Code = "404000001"; org.Name = "Buyer";
                DataRow phone = org.GetDataTableOrganizationPhones().NewRow();
                org.GetDataTableOrganizationPhones().Rows.Add(phone);
                phone["Phone"] = "+995 32 2000000";
                Assert.True(org.Update(), Errors(db));
                Assert.True(org.Get(org.ID, db), Errors(db));
                Assert.Equal(1, org.GetDataTableOrganizationPhones().Rows.Count);
                org.Name = "Main buyer";
                Assert.True(org.Update(), Errors(db));
                Assert.True(org.Get("404000001", db), Errors(db));
                Assert.Equal("Main buyer", org.Name);
                Assert.Equal(1, org.GetDataTableOrganizationPhones().Rows.Count);

                Person person = new Person();
                Assert.True(person.AddNew(db), Errors(db));
                person.Code = "01001000001"; person.Name = "John Smith";
                person.IsBirthDayNull = false; person.BirthDay = new DateTime(1980, 5, 1);
                Assert.True(person.Update(), Errors(db));
                Assert.True(person.Get("01001000001", db), Errors(db));
                Assert.Equal(new DateTime(1980, 5, 1), person.BirthDay);
                Assert.Equal("01001000001", Names(person.GetDataTable(db), "Code"));
                Assert.Equal("206033754,404000001", Names(org.GetDataTable(db), "Code"));

                Owner owner = new Owner();
                Assert.True(owner.Get(db), Errors(db));
                owner.Code = "200000000"; owner.Name = "Demo company Ltd";
                DataRow ownerAccount = owner.GetDataTableOwnerBankAccounts().NewRow();
                owner.GetDataTableOwnerBankAccounts().Rows.Add(ownerAccount);
                ownerAccount["Account"] = "GE00BG0000000002"; ownerAccount["Bank code"] = "BAGAGE22"; ownerAccount["Related accounting account"] = "1210";
                Assert.True(owner.Update(), Errors(db));
                Assert.True(owner.Get(db), Errors(db));
                Assert.Equal("Demo company Ltd:1210", owner.Name + ":" + owner.GetDataTableOwnerBankAccounts().Rows[0]["Related accounting account"]);
                Assert.Equal("GE00BG0000000002:1:2", demo.Scalar("SELECT Account || ':' || OA_BanksID || ':' || OA_AccountsID FROM OA_OwnerBankAccounts"));

                Assert.Equal("206033754:0:GE00BG0000000001,404000001:0:,01001000001:1:", demo.Scalar("SELECT group_concat(d.Code || ':' || d.IsPerson || ':' || IFNULL(b.Account,'')) FROM OA_DebitorCreditor d LEFT JOIN OA_DebitorCreditorBankAccounts b ON b.OA_DebitorCreditorID=d.OA_DebitorCreditorID"));
                Assert.True(person.Delete(person.ID, db), Errors(db));
                Assert.True(org.Delete("404000001", db), Errors(db));
                Assert.True(dc.Delete(dc.ID, db), Errors(db));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT (SELECT COUNT(*) FROM OA_DebitorCreditor)+(SELECT COUNT(*) FROM OA_DebitorCreditorBankAccounts)+(SELECT COUNT(*) FROM OA_DebitorCreditorPhones)")));
            }
        }
            // Posts debit 1110 / credit the given account, as the program's cash transaction does.
        static int Post(DataBase db, string DebitAccount, string CreditAccount, double Amount)
        {
            Transaction t = new Transaction();
            t.AddNew(db, true);
            t.TransactionDate = DateTime.Now;
            t.EntriesListView.Rows[0]["Account"] = DebitAccount;
            t.EntriesListView.Rows.Add(t.EntriesListView.NewRow());
            t.EntriesListView.Rows[1]["Account"] = CreditAccount;
            t.EntriesListView.Rows[1]["Credit amount"] = Amount;
            Assert.True(t.Update(true, true), Errors(db));
            return t.ID;
        }

        [Fact]
        public void B9_DebitorCreditorBalancesAndTurnover()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                DebitorCreditor dc = new DebitorCreditor();
                dc.AddNew(db); dc.Code = "206033754"; dc.Name = "Supplier";
                Assert.True(dc.Update(), Errors(db));
                int account = new Account().GetDebitorCreditorAccountByParent("3110", dc.ID, db, true);
                string number = demo.Scalar("SELECT Account FROM OA_Accounts WHERE OA_AccountsID=" + account).ToString();
                Post(db, "1110", number, 50);
                Post(db, number, "1110", 20);

                DPCC dpcc = new DPCC();
                dpcc.ClearStruc();
                DataTable balances = new DebitorCreditorBalances().GetDataTable(db, dpcc, "3110");
                Assert.True(balances.Rows.Count == 1, Errors(db));
                Assert.Equal(30.0, Convert.ToDouble(balances.Rows[0]["Credit balance"]));

                dpcc.DiapazonStartDate = DateTime.Today; dpcc.DiapazonEndDate = DateTime.Today.AddDays(1);
                DataTable turnover = new DebitorCreditorTurnover().GetDataTable(db, dpcc, false);
                Assert.True(turnover.Rows.Count == 1, Errors(db));
                Assert.Equal("20:-50", turnover.Rows[0]["Total+"] + ":" + turnover.Rows[0]["Total-"]);
            }
        }
            [Fact]
        public void B11_CurrenciesAndRates()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                Currency usd = new Currency();
                Assert.True(usd.AddNew(db), Errors(db));
                usd.Currency_ = "USD"; usd.Name = "US dollar";
                usd.RateDate = DateTime.Today.AddDays(-1); usd.NumberOfUnits = 1; usd.Rate = 2.7;
                Assert.True(usd.Update(true), Errors(db));
                Assert.True(usd.Get("USD", DateTime.Today, db), Errors(db));
                Assert.Equal("US dollar:2.7", usd.Name + ":" + usd.CurrencyRate);
                usd.Name = "United States dollar";
                Assert.True(usd.Update(), Errors(db));

                CurrencyRates rates = new CurrencyRates();
                Assert.True(rates.AddNew(db), Errors(db));
                rates.Currency_ = "USD"; rates.NumberOfUnits = 10; rates.Rate = 28; rates.RateDate = DateTime.Today;
                Assert.True(rates.Update(), Errors(db));
                Assert.Equal(28.0, rates.GetRate("USD", DateTime.Today, db));
                Assert.True(rates.Get(rates.ID, db), Errors(db));
                Assert.Equal(2.8, rates.CurrencyRate);
                Assert.Equal(2.7, new Currency().GetCrossRate(DateTime.Today.AddDays(-1), "USD", "GEL", db));

                DPCC dpcc = new DPCC();
                dpcc.ClearStruc();
                DataTable currencies = new DataTable();
                Assert.True(usd.ListFillData(db, ref currencies, dpcc.Structure), Errors(db));
                Assert.Equal("GEL,USD", Names(currencies, "Currency"));
                dpcc.DiapazonStartDate = DateTime.Today.AddDays(-1); dpcc.DiapazonEndDate = DateTime.Today.AddDays(1);
                Assert.Equal(2, rates.GetDataTable(db, dpcc).Rows.Count);

                Assert.True(rates.Delete(rates.ID, db), Errors(db));
                Assert.Equal("United States dollar:1", demo.Scalar("SELECT Name || ':' || (SELECT COUNT(*) FROM OA_Rates WHERE OA_CurrenciesID=" + usd.ID + ") FROM OA_Currencies WHERE Currency='USD'"));
                Assert.True(usd.Delete("USD", db), Errors(db));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_Rates WHERE OA_CurrenciesID=" + usd.ID)));
            }
        }
            [Fact]
        public void B10_CashOrders()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                CashIncomeOrder income = new CashIncomeOrder();
                Assert.True(income.AddNew(db), Errors(db));
                income.DocumentDate = DateTime.Now; income.CorrAccount = "1210"; income.Currency = "GEL";
                income.Amount = 100; income.Payer = "Cashier"; income.Base = "Cash from bank";
                Assert.True(income.CreateTransactionEntries(), Errors(db));
                Assert.True(income.Update(), Errors(db));
                Assert.True(income.Get(income.ID, db), Errors(db));
                Assert.Equal("1:1210:100:Cashier", income.DocumentNumber + ":" + income.CorrAccount + ":" + income.Amount + ":" + income.Payer);
                income.Amount = 120;
                Assert.True(income.CreateTransactionEntries(), Errors(db));
                Assert.True(income.Update(), Errors(db));
                Assert.Equal("1110:120.0,1210:-120.0", demo.Scalar("SELECT group_concat(a.Account || ':' || e.Amount) FROM (SELECT * FROM OA_Entries WHERE OA_TransactionsID=" + income.ID + " ORDER BY SequenceNumber) e JOIN OA_Accounts a ON a.OA_AccountsID=e.OA_AccountsID"));
                Assert.Equal("1", Names(income.GetDataTable(db), "Document number"));

                CashOutLayOrder outlay = new CashOutLayOrder();
                Assert.True(outlay.AddNew(db), Errors(db));
                outlay.DocumentDate = DateTime.Now; outlay.CorrAccount = "1210"; outlay.Currency = "GEL";
                outlay.Amount = 30; outlay.Receiver = "Bank"; outlay.Document = "Passport";
                Assert.True(outlay.CreateTransactionEntries(), Errors(db));
                Assert.True(outlay.Update(), Errors(db));
                Assert.True(outlay.Get(outlay.ID, db), Errors(db));
                Assert.Equal("1:30:Passport", outlay.DocumentNumber + ":" + outlay.Amount + ":" + outlay.Document);
                Assert.Equal("1110:-30.0,1210:30.0", demo.Scalar("SELECT group_concat(a.Account || ':' || e.Amount) FROM (SELECT * FROM OA_Entries WHERE OA_TransactionsID=" + outlay.ID + " ORDER BY SequenceNumber) e JOIN OA_Accounts a ON a.OA_AccountsID=e.OA_AccountsID"));
                Assert.Equal(1, outlay.GetDataTable(db).Rows.Count);

                Assert.True(income.Delete(income.ID, db), Errors(db));
                Assert.True(outlay.Delete(outlay.ID, db), Errors(db));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT (SELECT COUNT(*) FROM OA_Transactions)+(SELECT COUNT(*) FROM OA_Entries)")));
            }
        }
            // The owner's bank account GE00BG0000000002 at bank BAGAGE22, kept on account 1210, and a
        // supplier 206033754: what bank transfers pay from and to.
        static DebitorCreditor OwnerAccountAndSupplier(DataBase db)
        {
            Banks bank = new Banks();
            bank.AddNew(db); bank.Code = "BAGAGE22"; bank.Name = "Bank of Georgia";
            Assert.True(bank.Update(), Errors(db));
            Owner owner = new Owner();
            Assert.True(owner.Get(db), Errors(db));
            owner.Code = "200000000";
            DataRow account = owner.GetDataTableOwnerBankAccounts().NewRow();
            owner.GetDataTableOwnerBankAccounts().Rows.Add(account);
            account["Account"] = "GE00BG0000000002"; account["Bank code"] = "BAGAGE22"; account["Related accounting account"] = "1210";
            Assert.True(owner.Update(), Errors(db));
            DebitorCreditor dc = new DebitorCreditor();
            dc.AddNew(db); dc.Code = "206033754"; dc.Name = "Supplier";
            Assert.True(dc.Update(), Errors(db));
            return dc;
        }

        static string Entries(DemoDatabase demo, int TransactionID)
        {
            return (string)demo.Scalar("SELECT group_concat(a.Account || ':' || e.Amount) FROM (SELECT * FROM OA_Entries WHERE OA_TransactionsID=" + TransactionID + " ORDER BY SequenceNumber) e JOIN OA_Accounts a ON a.OA_AccountsID=e.OA_AccountsID");
        }

        [Fact]
        public void B10_BankTransfers()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                OwnerAccountAndSupplier(db);
                BankTransfers transfer = new BankTransfers();
                Assert.True(transfer.AddNew(db, "GE00BG0000000002"), Errors(db));
                Assert.Equal("BAGAGE22:1210", transfer.PayerBankCode + ":" + transfer.BankAccount);
                transfer.ReceiverCode = "206033754"; transfer.ReceiverBankAccount = "GE00BG0000000001"; transfer.Amount = 40; transfer.Comment = "Payment";
                Assert.True(transfer.CreateTransactionEntries(), Errors(db));
                Assert.True(transfer.Update(), Errors(db));
                Assert.True(transfer.Get(transfer.ID, db), Errors(db));
                Assert.Equal("1:Supplier:40", transfer.DocumentNumber + ":" + transfer.Receiver + ":" + transfer.Amount);
                Assert.Equal("1210:-40.0,3110 1:40.0", Entries(demo, transfer.ID));
                Assert.Equal("Supplier", Names(transfer.GetDataTable(db), "Receiver"));
                Assert.True(transfer.Delete(transfer.ID, db), Errors(db));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_Transactions")));
            }
        }
    }
}

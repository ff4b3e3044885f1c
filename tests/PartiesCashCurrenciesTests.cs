// Parties, cash and bank, and currencies: each class through its own public
// methods against a fresh demo database, and the rules those jobs rest on.
using System;
using System.Data;
using OA_BusinessObject;
using Xunit;
using static OA.Tests.DemoDatabase;

namespace OA.Tests
{
    public class PartiesCashCurrenciesTests
    {
        static string Names(DataTable t, string column)
        {
            string s = "";
            foreach (DataRow r in t.Rows) s += (s == "" ? "" : ",") + r[column];
            return s;
        }

        // The list's values of a column, as "a,b,c", for the rows that match the filter.
        static string Names(DataTable t, string column, string filter)
        {
            string s = "";
            foreach (DataRow r in t.Select(filter)) s += (s == "" ? "" : ",") + r[column];
            return s;
        }

        /// <summary>
        /// Counts rows through raw SQL, so the argument is a table name with any WHERE clause added
        /// on, e.g. "OA_City WHERE Name='Tbilisi'". Convert.ToInt64 takes the boxed value from
        /// Scalar, so every caller compares against a long (0L, 30L).
        /// </summary>
        static long Count(DemoDatabase demo, string Table)
        {
            return Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM " + Table));
        }

        // "account:amount" of a transaction's entries, in entry order.
        static string Entries(DemoDatabase demo, int TransactionID)
        {
            // The inner subquery sorts the transaction's entries by SequenceNumber before the
            // join, and group_concat joins them with commas. Amounts come back as reals, with
            // debits positive and credits negative, e.g. "1110:120.0,1210:-120.0".
            return (string)demo.Scalar("SELECT group_concat(a.Account || ':' || e.Amount) FROM (SELECT * FROM OA_Entries WHERE OA_TransactionsID=" + TransactionID + " ORDER BY SequenceNumber) e JOIN OA_Accounts a ON a.OA_AccountsID=e.OA_AccountsID");
        }

        /// <summary>
        /// AddNew must succeed, but the result of Update is returned rather than asserted. That
        /// lets callers check a refused save (a duplicate code or the evaluation limit) as well as
        /// a successful one. The name is always "Party " + Code, which bank transfers later show as
        /// the receiver.
        /// </summary>
        static bool AddDebitorCreditor(DataBase db, string Code)
        {
            DebitorCreditor dc = new DebitorCreditor();
            Assert.True(dc.AddNew(db), Errors(db));
            dc.Code = Code; dc.Name = "Party " + Code;
            return dc.Update();
        }

        // Bank BAGAGE22, the owner's account GE00BG0000000002 there (kept on account 1210) and a
        // supplier 206033754: what the parties and the bank transfers start from.
        static void BankOwnerAndSupplier(DataBase db)
        {
            Banks bank = new Banks();
            Assert.True(bank.AddNew(db));
            bank.Code = "BAGAGE22"; bank.Name = "Bank of Georgia";
            Assert.True(bank.Update(), Errors(db));
            Owner owner = new Owner();
            // Get(db) takes no key and loads the single owner record, which is then edited in
            // place.
            Assert.True(owner.Get(db), Errors(db));
            owner.Code = "200000000"; owner.Name = "Demo company Ltd";
            // The row is added to the table before its fields are set. As UnknownBankCodeIsRefused
            // shows, assigning "Bank code" on a row that is already added looks the bank up, so
            // the bank has to exist first.
            DataRow account = owner.GetDataTableOwnerBankAccounts().NewRow();
            owner.GetDataTableOwnerBankAccounts().Rows.Add(account);
            // Account 1210 is the ledger account a bank transfer from this bank account later
            // carries as its BankAccount.
            account["Account"] = "GE00BG0000000002"; account["Bank code"] = "BAGAGE22"; account["Related accounting account"] = "1210";
            Assert.True(owner.Update(), Errors(db));
            Assert.True(AddDebitorCreditor(db, "206033754"), Errors(db));
        }

        // Posts debit / credit of the given accounts, as the program's cash transaction does.
        static void Post(DataBase db, string DebitAccount, string CreditAccount, double Amount)
        {
            // AddNew(db, true) leaves one entry row at index 0, which becomes the debit line with
            // only its account set. A second row is added for the credit, and only that row gets
            // an amount.
            Transaction t = new Transaction();
            t.AddNew(db, true);
            t.TransactionDate = DateTime.Now;
            t.EntriesListView.Rows[0]["Account"] = DebitAccount;
            t.EntriesListView.Rows.Add(t.EntriesListView.NewRow());
            t.EntriesListView.Rows[1]["Account"] = CreditAccount;
            t.EntriesListView.Rows[1]["Credit amount"] = Amount;
            Assert.True(t.Update(true, true), Errors(db));
        }

        // A delete the database refuses because other rows still point at the record: error 51109
        // with the code's text for native error 25025.
        static void RefusedAsInUse(DataBase db)
        {
            // Only the newest error row is read, so this must run straight after the refused
            // delete, before any other call can log an error.
            DataRow last = db.ErrorDataTable.Rows[db.ErrorDataTable.Rows.Count - 1];
            Assert.Equal("51109", last["ErrorNumber"].ToString());
            Assert.Contains("<T>Exist relation to another table.</T>", last["Comment"].ToString());
            Assert.Contains("[25025]", last["Comment"].ToString());
        }

        [Fact]
        public void Parties()
        {
            using (var demo = new DemoDatabase())
            {
                // db is the connection every business object takes. demo is used only for raw SQL
                // checks through Scalar, and disposing it ends the fresh database.
                DataBase db = Connect();
                Country country = new Country();
                Assert.True(country.AddNew(db));
                country.Name = "Georgia"; country.CountryCode = "GE"; country.NumericCode = 268;
                Assert.True(country.Update(), Errors(db));
                City city = new City();
                Assert.True(city.AddNew(db));
                // The city refers to its country by name, so the country must be saved first; the
                // reload then shows that CountryName came back from the database.
                city.Name = "Tbilisi"; city.CountryName = "Georgia";
                Assert.True(city.Update(), Errors(db));
                Assert.True(city.Get("Tbilisi", db), Errors(db));
                Assert.Equal("Georgia", city.CountryName);
                DebitorCreditorGroup group = new DebitorCreditorGroup();
                Assert.True(group.AddNew(db));
                group.Name = "Suppliers";
                Assert.True(group.Update(), Errors(db));
                // The bank, the owner's bank account and supplier 206033754 are made here, and the
                // rest of this test edits them.
                BankOwnerAndSupplier(db);
                Owner owner = new Owner();
                Assert.True(owner.Get(db), Errors(db));
                Assert.Equal("Demo company Ltd:1210", owner.Name + ":" + owner.GetDataTableOwnerBankAccounts().Rows[0]["Related accounting account"]);

                DebitorCreditor dc = new DebitorCreditor();
                // The supplier is loaded by code. group.ID and city.ID were set when those records
                // were saved, and they are used to link the supplier below.
                Assert.True(dc.Get("206033754", db), Errors(db));
                dc.Name = "Supplier"; dc.OA_DebitorCreditorGroupID = group.ID; dc.OA_CityID = city.ID;
                // This party bank-account row has no related ledger account, unlike the owner's.
                // Its bank name is resolved from the code only on the reload by ID.
                DataRow account = dc.GetDataTableDebitorCreditorBankAccounts().NewRow();
                dc.GetDataTableDebitorCreditorBankAccounts().Rows.Add(account);
                account["Account"] = "GE00BG0000000001"; account["Bank code"] = "BAGAGE22";
                Assert.True(dc.Update(), Errors(db));
                Assert.True(dc.Get(dc.ID, db), Errors(db));
                Assert.Equal("Bank of Georgia", dc.GetDataTableDebitorCreditorBankAccounts().Rows[0]["Bank name"]);
                // The party list shows group and city by name, not by ID, and each column is
                // filtered to the supplier's row.
                Assert.Equal("Suppliers:Tbilisi", Names(dc.GetDataTable(db), "Group", "Code='206033754'") + ":" + Names(dc.GetDataTable(db), "City", "Code='206033754'"));

                Organization org = new Organization();
                Assert.True(org.AddNew(db), Errors(db));
                org.Code = "404000001"; org.Name = "Buyer";
                DataRow phone = org.GetDataTableOrganizationPhones().NewRow();
                org.GetDataTableOrganizationPhones().Rows.Add(phone);
                phone["Phone"] = "+995 32 2000000";
                Assert.True(org.Update(), Errors(db));
                Assert.True(org.Get("404000001", db), Errors(db));
                Assert.Equal("Buyer:1", org.Name + ":" + org.GetDataTableOrganizationPhones().Rows.Count);
                Organization copy = new Organization();
                // Duplicate copies the organization together with its phone row, as the raw query
                // below shows for 404000002. Only the code has to change before saving, because a
                // second organization with the same code is refused (error 51128).
                Assert.True(copy.Duplicate(db, org.ID), Errors(db));
                copy.Code = "404000002";
                Assert.True(copy.Update(), Errors(db));
                Person person = new Person();
                Assert.True(person.AddNew(db), Errors(db));
                person.Code = "01001000001"; person.Name = "John Smith"; person.IsBirthDayNull = false; person.BirthDay = new DateTime(1980, 5, 1);
                Assert.True(person.Update(), Errors(db));
                Assert.True(person.Get("01001000001", db), Errors(db));
                Assert.Equal(new DateTime(1980, 5, 1), person.BirthDay);
                // Organizations and persons share one party table, split by IsPerson. The
                // organization list therefore holds the supplier and both organizations, and the
                // person list holds only the person.
                Assert.Equal("206033754,404000001,404000002|01001000001", Names(org.GetDataTable(db), "Code", "Code IN ('206033754','404000001','404000002','01001000001')") + "|" + Names(person.GetDataTable(db), "Code", "Code IN ('206033754','404000001','404000002','01001000001')"));
                // This builds one item per party: code, IsPerson, then the bank account, or the
                // phone when there is none, or "". The person has neither, so its item ends in
                // ":".
                Assert.Equal("206033754:0:GE00BG0000000001,404000001:0:+995 32 2000000,404000002:0:+995 32 2000000,01001000001:1:", demo.Scalar("SELECT group_concat(d.Code || ':' || d.IsPerson || ':' || IFNULL(b.Account,IFNULL(p.Phone,''))) FROM OA_DebitorCreditor d LEFT JOIN OA_DebitorCreditorBankAccounts b ON b.OA_DebitorCreditorID=d.OA_DebitorCreditorID LEFT JOIN OA_DebitorCreditorPhones p ON p.OA_DebitorCreditorID=d.OA_DebitorCreditorID WHERE d.Code IN ('206033754','404000001','404000002','01001000001')"));

                // The call returns an account ID under 3110 for this party, and the query turns it
                // into the account's code. That code is what Post needs, because entries are
                // posted by account code.
                string supplierAccount = demo.Scalar("SELECT Account FROM OA_Accounts WHERE OA_AccountsID=" + new Account().GetDebitorCreditorAccountByParent("3110", dc.ID, db, true)).ToString();
                // This credits the supplier 50 and then debits it 20, so its credit balance on
                // 3110 is 50 - 20 = 30.
                Post(db, "1110", supplierAccount, 50);
                Post(db, supplierAccount, "1110", 20);
                DPCC dpcc = new DPCC();
                // With the filter structure cleared and no date range set, the balances cover
                // every posting.
                dpcc.ClearStruc();
                DataTable balances = new DebitorCreditorBalances().GetDataTable(db, dpcc, "3110");
                Assert.Equal("30", Names(balances, "Credit balance", "Code='206033754'"));
                // The range from today to tomorrow holds both postings, which were dated
                // DateTime.Now. Turnover shows the debit side as Total+ 20 and the credits as
                // Total- -50.
                dpcc.DiapazonStartDate = DateTime.Today; dpcc.DiapazonEndDate = DateTime.Today.AddDays(1);
                DataTable turnover = new DebitorCreditorTurnover().GetDataTable(db, dpcc, false);
                Assert.Equal("20:-50", Names(turnover, "Total+", "Code='206033754'") + ":" + Names(turnover, "Total-", "Code='206033754'"));

                // The person is deleted by ID and the copy by code, so both Delete overloads are
                // exercised. Neither party has postings.
                Assert.True(person.Delete(person.ID, db), Errors(db));
                Assert.True(copy.Delete("404000002", db), Errors(db));
                // A group and a city are deleted once no party points at them.
                dc.OA_DebitorCreditorGroupID = 0; dc.OA_CityID = 0;
                Assert.True(dc.Update(), Errors(db));
                Assert.True(group.Delete(group.ID, db), Errors(db));
                Assert.True(city.Delete(city.ID, db), Errors(db));
                // The country can go only after the city that named it is deleted.
                Assert.True(country.Delete("Georgia", db), Errors(db));
                // The expected result traces as follows: the supplier and 404000001 remain; the
                // copy's phone went with it (0); and the group, city and country are all gone
                // (0:0:0).
                Assert.Equal("206033754,404000001:0:0:0:0", demo.Scalar("SELECT group_concat(Code) FROM OA_DebitorCreditor WHERE Code IN ('206033754','404000001','404000002','01001000001')") + ":" + Count(demo, "OA_DebitorCreditorPhones WHERE OA_DebitorCreditorID=" + copy.ID) + ":" + Count(demo, "OA_DebitorCreditorGroup WHERE Name='Suppliers'") + ":" + Count(demo, "OA_City WHERE Name='Tbilisi'") + ":" + Count(demo, "OA_Country WHERE Name='Georgia'"));
            }
        }

        [Fact]
        public void CashAndBank()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                BankTransferTreasuryCodes treasury = new BankTransferTreasuryCodes();
                Assert.True(treasury.AddNew(db));
                treasury.Code = "101001000"; treasury.Name = "Income tax"; treasury.BackTaxation = true;
                Assert.True(treasury.Update(), Errors(db));
                BankTransfersTaxDepartCodes tax = new BankTransfersTaxDepartCodes();
                Assert.True(tax.AddNew(db));
                tax.Code = "01"; tax.Name = "Tbilisi tax office";
                Assert.True(tax.Update(), Errors(db));
                BankTransfersTransitCodes transit = new BankTransfersTransitCodes();
                Assert.True(transit.AddNew(db));
                transit.Code = "T1"; transit.Name = "Transit";
                Assert.True(transit.Update(), Errors(db));
                // && stops at the first Get that fails, and Errors(db) then reports why.
                Assert.True(treasury.Get(treasury.ID, db) && tax.Get(tax.ID, db) && transit.Get(transit.ID, db), Errors(db));
                Assert.True(treasury.BackTaxation);
                treasury.Name = "Personal income tax";
                Assert.True(treasury.Update(), Errors(db));
                Assert.Equal("Personal income tax:01:T1", Names(treasury.GetDataTable(db), "Name", "Code='101001000'") + ":" + Names(tax.GetDataTable(db), "Code", "Name='Tbilisi tax office'") + ":" + Names(transit.GetDataTable(db), "Code", "Name='Transit'"));
                Assert.True(treasury.Delete(treasury.ID, db) && tax.Delete(tax.ID, db) && transit.Delete(transit.ID, db), Errors(db));
                // The three counts are added together, so a total of 0 means every one of the
                // three lookup records was deleted.
                Assert.Equal(0L, Count(demo, "OA_BankTransfersTreasuryCodes WHERE Code='101001000'") + Count(demo, "OA_BankTransfersTaxDepartCodes WHERE Code='01'") + Count(demo, "OA_BankTransfersTransitCodes WHERE Code='T1'"));

                CashIncomeOrder income = new CashIncomeOrder();
                Assert.True(income.AddNew(db), Errors(db));
                income.DocumentDate = DateTime.Now; income.CorrAccount = "1210"; income.Currency = "GEL"; income.Amount = 100; income.Payer = "Cashier";
                // Entries are built from the header fields before Update saves them, so the
                // amount, account and currency must already be set.
                Assert.True(income.CreateTransactionEntries(), Errors(db));
                Assert.True(income.Update(), Errors(db));
                Assert.True(income.Get(income.ID, db), Errors(db));
                // Document number 1 is the first cash income order in the fresh database.
                Assert.Equal("1:1210:100:Cashier", income.DocumentNumber + ":" + income.CorrAccount + ":" + income.Amount + ":" + income.Payer);
                income.Amount = 120;
                // After the amount changes, the entries are rebuilt and replace the old ones. The
                // result is two entries of 120, with nothing left over from 100.
                Assert.True(income.CreateTransactionEntries(), Errors(db));
                Assert.True(income.Update(), Errors(db));
                // For an income order, cash 1110 is debited and the corresponding account is
                // credited.
                Assert.Equal("1110:120.0,1210:-120.0", Entries(demo, income.ID));
                CashOutLayOrder outlay = new CashOutLayOrder();
                Assert.True(outlay.AddNew(db), Errors(db));
                outlay.DocumentDate = DateTime.Now; outlay.CorrAccount = "1210"; outlay.Currency = "GEL"; outlay.Amount = 30; outlay.Receiver = "Bank"; outlay.Document = "Passport";
                Assert.True(outlay.CreateTransactionEntries(), Errors(db));
                Assert.True(outlay.Update(), Errors(db));
                Assert.True(outlay.Get(outlay.ID, db), Errors(db));
                // The outlay order is also number 1, so income and outlay orders are numbered
                // separately.
                Assert.Equal("1:30:Passport", outlay.DocumentNumber + ":" + outlay.Amount + ":" + outlay.Document);
                // An outlay mirrors the income order: cash 1110 is credited and 1210 is debited.
                Assert.Equal("1110:-30.0,1210:30.0", Entries(demo, outlay.ID));
                Assert.Equal("1|1", Names(income.GetDataTable(db), "Document number", "OA_TransactionsID=" + income.ID) + "|" + Names(outlay.GetDataTable(db), "Document number", "OA_TransactionsID=" + outlay.ID));

                BankOwnerAndSupplier(db);
                BankTransfers transfer = new BankTransfers();
                // AddNew is given the owner's account number and fills the payer bank code and the
                // ledger account from that owner bank-account row.
                Assert.True(transfer.AddNew(db, "GE00BG0000000002"), Errors(db));
                Assert.Equal("BAGAGE22:1210", transfer.PayerBankCode + ":" + transfer.BankAccount);
                transfer.ReceiverCode = "206033754"; transfer.ReceiverBankAccount = "GE00BG0000000001"; transfer.Amount = 40; transfer.Comment = "Payment";
                Assert.True(transfer.CreateTransactionEntries(), Errors(db));
                Assert.True(transfer.Update(), Errors(db));
                Assert.True(transfer.Get(transfer.ID, db), Errors(db));
                // The receiver's name is filled from ReceiverCode, which gives the name
                // AddDebitorCreditor set.
                Assert.Equal("1:Party 206033754:40", transfer.DocumentNumber + ":" + transfer.Receiver + ":" + transfer.Amount);
                // The bank account 1210 is credited 40, and the supplier's sub-account "3110 1" is
                // debited 40.
                Assert.Equal("1210:-40.0,3110 1:40.0", Entries(demo, transfer.ID));
                Currency usd = new Currency();
                // A USD rate of 2.5 is stored for today so that the foreign transfer has a
                // currency to name.
                usd.AddNew(db); usd.Currency_ = "USD"; usd.Name = "US dollar"; usd.RateDate = DateTime.Today; usd.NumberOfUnits = 1; usd.Rate = 2.5;
                Assert.True(usd.Update(true), Errors(db));
                BankTransferForeign foreign = new BankTransferForeign();
                Assert.True(foreign.AddNew(db, "GE00BG0000000002", "GE00BG0000000002"), Errors(db));
                foreign.Receiver = "Party 206033754"; foreign.Currency = "USD"; foreign.Amount = 100; foreign.ReceiverBankAccount = "US0001"; foreign.Comment = "Import";
                Assert.True(foreign.CreateTransactionEntries(), Errors(db));
                Assert.True(foreign.Update(), Errors(db));
                Assert.True(foreign.Get(foreign.ID, db), Errors(db));
                Assert.Equal("1:USD:100:1210", foreign.DocumentNumber + ":" + foreign.Currency + ":" + foreign.Amount + ":" + foreign.BankAccount);
                // The entries carry the entered 100, not 100 × 2.5.
                Assert.Equal("1210:-100.0,3110 1:100.0", Entries(demo, foreign.ID));
                // The evaluation copy runs under the demo licence, a single-currency one: the
                // entries refuse USD and stay in the register currency.
                Assert.Equal(GalmeBex.LicenseCurrencyTypeENUM.LicenseTypeENUM_SingleCurrency, db.LicenseType);
                Assert.Equal(1L, Convert.ToInt64(demo.Scalar("SELECT MAX(OA_CurrenciesID) FROM OA_Entries WHERE OA_TransactionsID=" + foreign.ID)));
                Assert.Equal("Party 206033754|USD", Names(transfer.GetDataTable(db), "Receiver", "OA_TransactionsID=" + transfer.ID) + "|" + Names(foreign.GetDataTable(db), "Currency", "OA_TransactionsID=" + foreign.ID));

                // Deleting each document removes its transaction row and all of its entries; the
                // ID list below checks both tables at once.
                Assert.True(income.Delete(income.ID, db) && outlay.Delete(outlay.ID, db), Errors(db));
                Assert.True(transfer.Delete(transfer.ID, db) && foreign.Delete(foreign.ID, db), Errors(db));
                string ids = income.ID + "," + outlay.ID + "," + transfer.ID + "," + foreign.ID;
                Assert.Equal(0L, Count(demo, "OA_Transactions WHERE OA_TransactionsID IN (" + ids + ")") + Count(demo, "OA_Entries WHERE OA_TransactionsID IN (" + ids + ")"));
            }
        }

        [Fact]
        public void CurrenciesAndRates()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                Currency usd = new Currency();
                Assert.True(usd.AddNew(db), Errors(db));
                usd.Currency_ = "USD"; usd.Name = "US dollar";
                // The rate is dated yesterday, yet the Get for today still finds 2.7 per unit.
                usd.RateDate = DateTime.Today.AddDays(-1); usd.NumberOfUnits = 1; usd.Rate = 2.7;
                Assert.True(usd.Update(true), Errors(db));
                Assert.True(usd.Get("USD", DateTime.Today, db), Errors(db));
                Assert.Equal("US dollar:2.7", usd.Name + ":" + usd.CurrencyRate);
                usd.Name = "United States dollar";
                // Update() without the flag leaves the rates alone. After today's rate is deleted,
                // only yesterday's rate remains.
                Assert.True(usd.Update(), Errors(db));

                CurrencyRates rates = new CurrencyRates();
                Assert.True(rates.AddNew(db), Errors(db));
                rates.Currency_ = "USD"; rates.NumberOfUnits = 10; rates.Rate = 28; rates.RateDate = DateTime.Today;
                Assert.True(rates.Update(), Errors(db));
                // GetRate returns the stored rate for the quoted units (28 for 10 USD).
                // CurrencyRate, after Get, gives the per-unit value 2.8.
                Assert.Equal(28.0, rates.GetRate("USD", DateTime.Today, db));
                Assert.True(rates.Get(rates.ID, db), Errors(db));
                Assert.Equal(2.8, rates.CurrencyRate);
                // Yesterday's rate was quoted per single unit, so the cross rate is simply 2.7.
                Assert.Equal(2.7, new Currency().GetCrossRate(DateTime.Today.AddDays(-1), "USD", "GEL", db));
                // Today's rate is quoted per 10 units: 28 for 10 USD is 2.8 GEL for one.
                Assert.Equal(2.8, new Currency().GetCrossRate(DateTime.Today, "USD", "GEL", db), 8);
                // The reverse direction is the reciprocal, 1 / 2.8, compared to 8 decimal places.
                Assert.Equal(1 / 2.8, new Currency().GetCrossRate(DateTime.Today, "GEL", "USD", db), 8);
                Assert.Equal(2.8, new CurrencyRates().GetCrossRate(DateTime.Today, "USD", "GEL", db), 8);

                DPCC dpcc = new DPCC();
                dpcc.ClearStruc();
                DataTable currencies = new DataTable();
                // The list is filled into the caller's table through ref. GEL is already in the
                // demo database, and USD follows it.
                Assert.True(usd.ListFillData(db, ref currencies, dpcc.Structure), Errors(db));
                Assert.Equal("GEL,USD", Names(currencies, "Currency", "Currency IN ('GEL','USD')"));
                dpcc.DiapazonStartDate = DateTime.Today.AddDays(-1); dpcc.DiapazonEndDate = DateTime.Today.AddDays(1);
                // The range from yesterday to tomorrow holds both USD rates, 2.7 and 28.
                Assert.Equal(2, rates.GetDataTable(db, dpcc).Select("Currency='USD'").Length);
                // The extra WHERE text filters on the stored Rate. Only the rate of 28 is above 3;
                // the 2.7 is not, even though 2.8 per unit would be.
                Assert.Single(rates.GetDataTable(db, dpcc, 0, "  WHERE [Currency]='USD' AND [Rate]>3").Rows);

                Assert.True(rates.Delete(rates.ID, db), Errors(db));
                // Deleting today's rate keeps the currency and yesterday's rate, so the result is
                // the new name and a count of 1.
                Assert.Equal("United States dollar:1", demo.Scalar("SELECT Name || ':' || (SELECT COUNT(*) FROM OA_Rates WHERE OA_CurrenciesID=" + usd.ID + ") FROM OA_Currencies WHERE Currency='USD'"));
                // Deleting the currency also removes its remaining rate.
                Assert.True(usd.Delete("USD", db), Errors(db));
                Assert.Equal(0L, Count(demo, "OA_Rates WHERE OA_CurrenciesID=" + usd.ID));
            }
        }

        [Fact]
        public void DuplicateCodesAreRefused()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                Assert.True(AddDebitorCreditor(db, "206033754"), Errors(db));
                Person person = new Person();
                // A person may take the same code as an organization, so codes are unique only
                // among parties of the same kind.
                person.AddNew(db); person.Code = "206033754"; person.Name = "A person may share an organization's code";
                Assert.True(person.Update(), Errors(db));
                // A second organization with the code is refused with 51128, and so is the second
                // person below.
                Assert.False(AddDebitorCreditor(db, "206033754"));
                Assert.Equal("51128", LastError(db));
                // AddNew is called again on the same Person object, which starts a new record.
                person.AddNew(db); person.Code = "206033754"; person.Name = "Second person";
                Assert.False(person.Update());
                Assert.Equal("51128", LastError(db));
                Currency gel = new Currency();
                // GEL already exists in the demo database, so a second GEL is refused with 51129.
                gel.AddNew(db); gel.Currency_ = "GEL"; gel.Name = "Second lari";
                Assert.False(gel.Update());
                Assert.Equal("51129", LastError(db));
                // Two parties hold the code (one organization and one person), and there is one
                // GEL.
                Assert.Equal("2:1", Count(demo, "OA_DebitorCreditor WHERE Code='206033754'") + ":" + Count(demo, "OA_Currencies WHERE Currency='GEL'"));
            }
        }

        [Fact]
        public void UnknownBankCodeIsRefused()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                Banks bank = new Banks();
                // Get returns false for a bank code that does not exist.
                Assert.False(bank.Get("NOSUCHBANK", db));
                Person person = new Person();
                person.AddNew(db);
                DataRow account = person.GetDataTablePersonBankAccounts().NewRow();
                person.GetDataTablePersonBankAccounts().Rows.Add(account);
                account["Bank code"] = "NOSUCHBANK";
                // Assigning the unknown code logs 51201 and leaves both "Bank code" and OA_BanksID
                // empty, so the joined text is "51201::".
                Assert.Equal("51201::", LastError(db) + ":" + account["Bank code"] + ":" + account["OA_BanksID"]);
            }
        }

        [Fact]
        public void RecordsInUseAreNotDeleted()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                BankOwnerAndSupplier(db);
                DebitorCreditor dc = new DebitorCreditor();
                Assert.True(dc.Get("206033754", db), Errors(db));
                // The posting to the supplier's 3110 sub-account gives the party entries that keep
                // it in use.
                Post(db, "1110", demo.Scalar("SELECT Account FROM OA_Accounts WHERE OA_AccountsID=" + new Account().GetDebitorCreditorAccountByParent("3110", dc.ID, db, true)).ToString(), 50);
                City city = new City();
                city.AddNew(db); city.Name = "Tbilisi";
                Assert.True(city.Update(), Errors(db));
                Person person = new Person();
                // The person points at the city, which keeps the city in use.
                person.AddNew(db); person.Code = "01001000001"; person.Name = "John Smith"; person.OA_CityID = city.ID;
                Assert.True(person.Update(), Errors(db));

                // Each refused delete is checked at once: the supplier has entries, the bank is
                // used by the owner's account row, and the city by the person.
                Assert.False(new DebitorCreditor().Delete("206033754", db));
                RefusedAsInUse(db);
                Assert.False(new Banks().Delete("BAGAGE22", db));
                RefusedAsInUse(db);
                Assert.False(city.Delete(city.ID, db));
                RefusedAsInUse(db);
                Assert.Equal("1:1:1", Count(demo, "OA_DebitorCreditor WHERE Code='206033754'") + ":" + Count(demo, "OA_Banks WHERE Code='BAGAGE22'") + ":" + Count(demo, "OA_City WHERE Name='Tbilisi'"));
            }
        }

        [Fact]
        public void EvaluationCopyKeepsToThirtyDebitorsCreditors()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                // This fills the party table up to exactly 30 rows, whatever the demo database
                // starts with. If it held 5, parties E6 to E30 would be added.
                for (long i = Count(demo, "OA_DebitorCreditor") + 1; i <= 30; i++) Assert.True(AddDebitorCreditor(db, "E" + i), Errors(db));
                // The 31st party is refused with 51205, and the organization below counts against
                // the same limit.
                Assert.False(AddDebitorCreditor(db, "31"));
                Assert.Equal("51205", LastError(db));
                Organization org = new Organization();
                org.AddNew(db); org.Code = "32"; org.Name = "Organization";
                Assert.False(org.Update());
                Assert.Equal("51205", LastError(db));
                Assert.Equal(30L, Count(demo, "OA_DebitorCreditor"));
                DebitorCreditor dc = new DebitorCreditor();
                // The limit stops only additions, so an existing party can still be edited and
                // saved.
                Assert.True(dc.Get("E30", db), Errors(db));
                dc.Name = "Still editable";
                Assert.True(dc.Update(), Errors(db));
            }
        }

        [Fact]
        public void CashOrderNumbersCountPerYear()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                CashIncomeOrder first = new CashIncomeOrder();
                first.AddNew(db); first.DocumentDate = DateTime.Now; first.CorrAccount = "1210"; first.Currency = "GEL"; first.Amount = 10;
                Assert.True(first.CreateTransactionEntries(), Errors(db));
                Assert.True(first.Update(), Errors(db));
                CashIncomeOrder second = new CashIncomeOrder();
                // The copy takes the next number in this year, 2.
                Assert.True(second.Duplicate(db, first.ID), Errors(db));
                Assert.Equal(2, second.DocumentNumber);
                // Moving the date into next year changes the number to 1, because numbering
                // restarts each year.
                second.DocumentDate = DateTime.Now.AddYears(1);
                Assert.Equal(1, second.DocumentNumber);
                // Number 1 is taken this year by the first order. Passing the first order's own ID
                // skips that order, and next year has no number 1 yet.
                Assert.True(second.AlreadyExistsNumericDocumentNumber(0, DateTime.Now, 1));
                Assert.False(second.AlreadyExistsNumericDocumentNumber(first.ID, DateTime.Now, 1));
                Assert.False(second.AlreadyExistsNumericDocumentNumber(0, DateTime.Now.AddYears(1), 1));
            }
        }
            [Fact]
        public void EvaluationCopyKeepsTo200Transactions()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                // The recursive CTE starts at the current count of non-start-balance transactions
                // and counts up to 199, so it inserts exactly enough rows to reach 200. Starting
                // from 0, it inserts 200 rows; starting from 5, it inserts 195. Scalar runs the
                // INSERT, and its result is ignored.
                demo.Scalar("WITH RECURSIVE n(i) AS (SELECT (SELECT COUNT(*) FROM OA_Transactions WHERE IsStartBalance=0) UNION ALL SELECT i+1 FROM n WHERE i<199) INSERT INTO OA_Transactions (TransactionDate,IsStartBalance,Delay) SELECT '2020-01-01',0,0 FROM n");
                Assert.Equal(200L, Count(demo, "OA_Transactions WHERE IsStartBalance=0"));
                CashOutLayOrder outlay = new CashOutLayOrder();
                outlay.AddNew(db); outlay.CorrAccount = "1210"; outlay.Currency = "GEL"; outlay.Amount = 30;
                // Building the entries still succeeds; the refusal (51205) comes only when Update
                // tries to save the 201st transaction.
                Assert.True(outlay.CreateTransactionEntries(), Errors(db));
                Assert.False(outlay.Update());
                Assert.Equal("51205", LastError(db));
                BankOwnerAndSupplier(db);
                BankTransfers transfer = new BankTransfers();
                transfer.AddNew(db); transfer.ReceiverCode = "206033754"; transfer.Amount = 40;
                Assert.True(transfer.CreateTransactionEntries(), Errors(db));
                Assert.False(transfer.Update());
                Assert.Equal("51205", LastError(db));
                // Neither refused document added a transaction, so the count stays at 200.
                Assert.Equal(200L, Count(demo, "OA_Transactions WHERE IsStartBalance=0"));
            }
        }
    }
}

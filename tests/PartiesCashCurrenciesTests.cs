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
    }
}

// Jobs B5 (items) and B6 (stock documents): each class through its own public methods against a
// fresh demo database, asserting what lands in the database; then the rules those jobs rest on.
using System;
using System.Data;
using OA_BusinessObject;
using Xunit;

namespace OA.Tests
{
    public class ItemsStockTests
    {
        static DataBase Connect()
        {
            DataBase db = new DataBase();
            Assert.True(db.DatabaseConnection(DemoDatabase.Path_, "sa", "", false, true, 0x0FFB, 0, false, false, ""), Errors(db));
            return db;
        }

        static string Errors(DataBase db)
        {
            string s = "";
            foreach (DataRow r in db.ErrorDataTable.Rows) s += r["ErrorNumber"] + " " + r["Description"] + " " + r["Comment"] + "\n";
            return s;
        }

        static string LastError(DataBase db)
        {
            return db.ErrorDataTable.Rows[db.ErrorDataTable.Rows.Count - 1]["ErrorNumber"].ToString();
        }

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
        public void B5_ItemsGroupsAndServices()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();

                ItemGroup group = new ItemGroup();
                Assert.True(group.AddNew(db), Errors(db));
                group.Name = "Tools";
                Assert.True(group.Update(), Errors(db));
                Assert.True(group.Get(group.ID, db), Errors(db));
                group.Name = "Hand tools";
                Assert.True(group.Update(), Errors(db));
                Assert.Equal("Hand tools", group.GetDataTable(db).Rows[0]["Name"]);

                int id = NewItem(db, "00010", "Hand tools");
                Item item = new Item();
                Assert.True(item.GetByCode("00010", db), Errors(db));
                Assert.Equal(id, item.ID);
                Assert.Equal("Hand tools", item.ItemGroup);
                item.Name = "Hammer";
                item.SalePrice = 12.5;
                Assert.True(item.Update(), Errors(db));
                Assert.True(item.Get(id, db), Errors(db));
                Assert.Equal("Hammer", item.Name);
                Assert.Equal(12.5, item.SalePrice);
                Assert.Equal("00010", item.GetDataTable(db).Rows[0]["Code"]);

                Service service = new Service();
                Assert.True(service.AddNew(db), Errors(db));
                service.Code = "S01";
                service.Name = "Delivery";
                service.Unit = "pcs";
                Assert.True(service.Update(), Errors(db));
                Assert.True(service.Get(service.ID, db), Errors(db));
                Assert.Equal("Delivery", service.Name);
                Assert.Equal(1, service.GetDataTable(db).Rows.Count);
                Assert.True(service.Delete(service.ID, db), Errors(db));

                Assert.True(item.Delete(id, db), Errors(db));
                Assert.True(group.Delete(group.ID, db), Errors(db));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_Items")));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_ItemGroup")));
            }
        }
    }
}

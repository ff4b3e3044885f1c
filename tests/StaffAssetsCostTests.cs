// Jobs B12 (staff and payroll), B13 (fixed assets) and B14 (cost accounting): each class through its
// own public methods against a fresh demo database, and the rules these jobs rest on.
using System;
using System.Data;
using OA_BusinessObject;
using Xunit;

namespace OA.Tests
{
    public class StaffAssetsCostTests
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

        [Fact]
        public void B14_CostCentresGroupsAndUnits()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                CostCentreGroup group = new CostCentreGroup();
                Assert.True(group.AddNew(db), Errors(db));
                group.Name = "Shops";
                Assert.True(group.Update(), Errors(db));
                Assert.True(group.Get("Shops", db), Errors(db));
                group.Comment = "retail";
                Assert.True(group.Update(), Errors(db));
                Assert.Equal("retail", demo.Scalar("SELECT Comment FROM OA_CostCentreGroup WHERE Name='Shops'"));
                Assert.Single(group.GetDataTable(db).Rows);

                CostCentre centre = new CostCentre();
                Assert.True(centre.AddNew(1, db), Errors(db));
                centre.CostCentreName = "Shop 1";
                centre.CostCentreGroupID = group.ID;
                centre.Address = "Main street 1";
                Assert.True(centre.Update(), Errors(db));
                int shop = centre.ID;
                Assert.True(centre.Get(shop, db), Errors(db));
                Assert.Equal("Main warehouse", centre.ParentCostCentre);
                Assert.Equal("Shops", centre.CostCentreGroup);
                centre.Zip = "0100";
                Assert.True(centre.Update(), Errors(db));
                Assert.Equal("0100:1:1", demo.Scalar("SELECT Zip || ':' || Level || ':' || Leaf FROM OA_CostCentre WHERE OA_CostCentreID=" + shop));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT Leaf FROM OA_CostCentre WHERE OA_CostCentreID=1")));
                Assert.Equal(2, centre.GetDataTable(db).Rows.Count);
                Assert.True(centre.Delete(shop, db), Errors(db));
                Assert.Equal(1L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_CostCentre")));
                Assert.True(group.Delete(group.ID, db), Errors(db));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_CostCentreGroup")));

                // Cost units are managerial accounting: the evaluation copy has no such licence.
                CostUnit unit = new CostUnit();
                Assert.Empty(unit.GetDataTable(db).Rows);
                Assert.True(unit.AddNew(0, db), Errors(db));
                unit.CostUnitName = "Product A";
                Assert.False(unit.Update());
                Assert.Equal("51214", LastError(db));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_CostUnit")));
            }
        }
    }
}

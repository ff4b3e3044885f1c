// Jobs B1 (database session), B15 (administration), B16 (recalculation) and L1 (licence) against a
// fresh demo database, through the business objects' own public methods.
using System;
using System.Data;
using OA_BusinessObject;
using Xunit;

namespace OA.Tests
{
    public class SessionAdministrationTests
    {
        static DataBase Connect(string User = "sa", string Password = "", bool ReadTaskNames = true)
        {
            DataBase db = new DataBase();
            Assert.True(db.DatabaseConnection(DemoDatabase.Path_, User, Password, ReadTaskNames, true, 0x0FFB, 0, false, false, ""), Errors(db));
            return db;
        }

        static string Errors(DataBase db)
        {
            string s = "";
            foreach (DataRow r in db.ErrorDataTable.Rows) s += r["ErrorNumber"] + " " + r["Description"] + " " + r["Comment"] + "\n";
            return s;
        }

        static long Count(DemoDatabase demo, string sql) { return Convert.ToInt64(demo.Scalar(sql)); }

        [Fact]
        public void B1_SessionConnectsLogsClosesReopensAndRefusesWrongPassword()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                Assert.True(db.isDBCompactEdition);
                Assert.True(db.UserIsAdministrator);
                Assert.Equal("GEL", db.RegisterCurrency);
                Assert.Equal("1", db.ReplaceSystemVariables("[*UsersID*]"));
                Assert.Equal(1L, Count(demo, "SELECT COUNT(*) FROM OA_Log WHERE Action='LogIn' AND OA_UsersID=1"));

                Assert.True(db.CloseDatabase());
                Assert.Equal(ConnectionState.Closed, db.DBCeConnection.State);
                Assert.True(db.ReopenDatabase());
                Assert.Equal(ConnectionState.Open, db.DBCeConnection.State);

                db.ErrorAdd(123, "Test", "Comment", "", ErrorTypeENUM.ErrorType_Error, "", "", "");
                Assert.True(db.IsError());
                Assert.Equal(0, db.Error_IsErrorNumberExists(123));
                Assert.Equal("Test", db.ErrorDescription(0));
                db.ErrorClear();
                Assert.Equal(0, db.ErrorsCount());

                DataBase refused = new DataBase();
                Assert.False(refused.DatabaseConnection(DemoDatabase.Path_, "sa", "wrong", false, true, 0x0FFB, 0, false, false, ""));
                Assert.Equal(51017, refused.ErrorNumber(0));
            }
        }
    }
}

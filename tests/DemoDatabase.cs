// Test helper: a fresh demo database made from OA_BusinessObject/DemoDatabase.sql in a temporary
// folder that SQLCE_ROOT points at, so that the program's own path (c:\...\Default.sdf) opens it.
using System;
using System.Data;
using System.IO;
using Mono.Data.Sqlite;
using OA_BusinessObject;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace OA.Tests
{
    public sealed class DemoDatabase : IDisposable
    {
        public const string Path_ = @"c:\DORVOTRO Accounting 7.0 demo\Data\Default.sdf";
        public readonly string Root = Path.Combine(Path.GetTempPath(), "oa-demo-" + Guid.NewGuid().ToString("N"));
        public readonly string File_;

        public DemoDatabase()
        {
            string dir = Path.Combine(Root, "c", "DORVOTRO Accounting 7.0 demo", "Data");
            Directory.CreateDirectory(dir);
            File_ = Path.Combine(dir, "Default.sdf");
            string sql = File.ReadAllText(Path.Combine(RepoRoot(), "OA_BusinessObject", "DemoDatabase.sql"));
            using (var c = new SqliteConnection("Data Source=" + File_ + ";Version=3"))
            {
                c.Open();
                using (var cmd = new SqliteCommand(sql, c)) cmd.ExecuteNonQuery();
            }
            Environment.SetEnvironmentVariable("SQLCE_ROOT", Root);
        }

        // Reads one value straight from the SQLite file, beside the code under test.
        public object Scalar(string sql)
        {
            using (var c = new SqliteConnection("Data Source=" + File_ + ";Version=3"))
            {
                c.Open();
                using (var cmd = new SqliteCommand(sql, c)) return cmd.ExecuteScalar();
            }
        }

        // Logs in to the demo database as Form1 does (user sa, no password).
        public static DataBase Connect()
        {
            DataBase db = new DataBase();
            Assert.True(db.DatabaseConnection(Path_, "sa", "", false, true, 0x0FFB, 0, false, false, ""), Errors(db));
            return db;
        }

        public static string Errors(DataBase db)
        {
            string s = "";
            foreach (DataRow r in db.ErrorDataTable.Rows) s += r["ErrorNumber"] + " " + r["Description"] + " " + r["Comment"] + " " + r["Command"] + "\n";
            return s;
        }

        public static string LastError(DataBase db)
        {
            return db.ErrorDataTable.Rows.Count == 0 ? "" : db.ErrorDataTable.Rows[db.ErrorDataTable.Rows.Count - 1]["ErrorNumber"].ToString();
        }

        static string RepoRoot()
        {
            string d = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(d, "OA.sln"))) d = Path.GetDirectoryName(d);
            return d;
        }

        public void Dispose() { try { Directory.Delete(Root, true); } catch (IOException) { } }
    }
}

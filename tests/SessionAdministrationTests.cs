// The database session, administration, recalculation and the licence check against a
// fresh demo database, through the business objects' own public methods.
using System;
using System.Data;
using GalmeBex;
using OA_BusinessObject;
using Xunit;
using static OA.Tests.DemoDatabase;

namespace OA.Tests
{
    /// <summary>
    /// Each database test wraps its work in a using block over a DemoDatabase, and it also uses
    /// that object's Scalar to read and write rows directly. The assertions therefore check what
    /// was really stored, not only what the business objects report.
    /// </summary>
    public class SessionAdministrationTests
    {
        // Connects on the SQL Server Compact path and reads the task menu too.
        static DataBase Connect(string User = "sa", string Password = "")
        {
            DataBase db = new DataBase();
            // The default credentials are the demo administrator with an empty password. On
            // failure the assertion message carries the text from Errors(db), so a refused
            // connection shows its reason.
            Assert.True(db.DatabaseConnection(DemoDatabase.Path_, User, Password, true, true, 0x0FFB, 0, false, false, ""), Errors(db));
            // Every call returns a separate DataBase object, so a later Connect leaves earlier
            // sessions and their error lists as they were.
            return db;
        }

        /// <summary>
        /// Scalar returns an untyped object whose numeric type depends on the provider;
        /// Convert.ToInt64 turns it into a long so it can be compared with literals such as 1L or
        /// 0L.
        /// </summary>
        static long Count(DemoDatabase demo, string sql) { return Convert.ToInt64(demo.Scalar(sql)); }

        [Fact]
        public void SessionConnectsLogsClosesReopensAndRefusesWrongPassword()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                // The first row of the users table read for the path is the administrator the
                // session logged in as.
                Assert.Equal("sa", db.GetOA_Users(DemoDatabase.Path_).Rows[0]["UserName"]);
                Assert.True(db.isDBCompactEdition);
                Assert.True(db.UserIsAdministrator);
                Assert.Equal("GEL", db.RegisterCurrency);
                // The placeholder is replaced with the session's user ID, and the administrator is
                // user 1 here, so the text comes back as "1".
                Assert.Equal("1", db.ReplaceSystemVariables("[*UsersID*]"));
                // Connecting writes one LogIn row for user 1; only one connection has been made so
                // far in this test, so the count is exactly 1.
                Assert.Equal(1L, Count(demo, "SELECT COUNT(*) FROM OA_Log WHERE Action='LogIn' AND OA_UsersID=1"));
                Assert.True(db.CheckDBConnection(DemoDatabase.Path_), Errors(db));   // a check leaves the session as it is
                // State and the LogOut count are joined so that one assertion checks both: the
                // connection is still Open and no LogOut row exists.
                Assert.Equal("Open:0", db.DBCeConnection.State + ":" + Count(demo, "SELECT COUNT(*) FROM OA_Log WHERE Action='LogOut'"));

                // Close and reopen act on the same DataBase object, so the connection state goes
                // from Open to Closed and back to Open.
                Assert.True(db.CloseDatabase());
                Assert.Equal(ConnectionState.Closed, db.DBCeConnection.State);
                Assert.True(db.ReopenDatabase());
                Assert.Equal(ConnectionState.Open, db.DBCeConnection.State);

                // ErrorAdd appends an entry with number 123 to this session's error list.
                db.ErrorAdd(123, "Test", "Comment", "", ErrorTypeENUM.ErrorType_Error, "", "", "");
                Assert.True(db.IsError());
                // Error_IsErrorNumberExists returns the index of the entry with that number, not a
                // boolean; the entry is the only one in the list, so the index is 0.
                Assert.Equal(0, db.Error_IsErrorNumberExists(123));
                Assert.Equal("Test", db.ErrorDescription(0));
                // ErrorClear empties the list, which brings ErrorsCount back to 0.
                db.ErrorClear();
                Assert.Equal(0, db.ErrorsCount());

                // A new DataBase object is used so that the refusal's error is the first entry, at
                // index 0, of its own list.
                DataBase refused = new DataBase();
                // A wrong password is refused, and the refusal is recorded as error 51017.
                Assert.False(refused.DatabaseConnection(DemoDatabase.Path_, "sa", "wrong", false, true, 0x0FFB, 0, false, false, ""));
                Assert.Equal(51017, refused.ErrorNumber(0));
                // The user is inserted directly with a NULL department, so no business-object
                // check runs on it; the connection below refuses this user with 51016.
                demo.Scalar("INSERT INTO OA_Users (UserName,OA_DepartmentsID,Disable) VALUES ('nodepartment',NULL,0)");
                DataBase nodepartment = new DataBase();
                Assert.False(nodepartment.DatabaseConnection(DemoDatabase.Path_, "nodepartment", "", false, true, 0x0FFB, 0, false, false, ""));
                Assert.Equal(51016, nodepartment.ErrorNumber(0));
            }
        }

        // Users are added only below the administrators' own department (Users.CheckProperties).
        static int AddDepartment(DataBase db)
        {
            // AddNew(1, db) places the new department under department 1. The ID is returned after
            // Update has saved the row.
            Departments department = new Departments();
            Assert.True(department.AddNew(1, db), Errors(db));
            department.DepartmentName = "Accountants";
            Assert.True(department.Update(), Errors(db));
            return department.ID;
        }

        /// <summary>
        /// Creates the user "clerk" with password "pw" in a new department and returns its ID.
        /// Other tests log in with exactly these credentials, so changing them here breaks those
        /// Connect calls.
        /// </summary>
        static int AddClerk(DataBase db)
        {
            Users user = new Users();
            Assert.True(user.AddNew(db), Errors(db));
            user.UserName = "clerk";
            // The chained assignment gives Password and ConfirmPassword the same value; a mismatch
            // is refused with 51082, as a later test shows.
            user.Password = user.ConfirmPassword = "pw";
            user.OA_DepartmentsID = AddDepartment(db);
            Assert.True(user.Update(), Errors(db));
            return user.ID;
        }

        static int RowOf(DataTable dt, string Column, string Value)
        {
            // This is a linear scan that compares each cell's ToString with Value, so a DBNull
            // cell matches only an empty string. The first matching index is returned, and -1
            // means no row matched.
            for (int i = 0; i < dt.Rows.Count; i++) if (dt.Rows[i][Column].ToString() == Value) return i;
            return -1;
        }

        [Fact]
        public void PermissionsOfTablesAndViewsBindTheUsersSession()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                // The clerk is the user whose permissions are edited below; the administrator
                // session keeps full rights throughout.
                int clerk = AddClerk(db);
                TaskMenu menu = new TaskMenu();
                // Two top-level menu entries are created, and Journal is later disabled for the
                // clerk, so only Reports should remain in the clerk's task menu.
                foreach (string text in new[] { "Reports", "Journal" })
                {
                    Assert.True(menu.AddNew(0, db), Errors(db));
                    menu.MenuText = text;
                    Assert.True(menu.Update(), Errors(db));
                }
                // This macro is later disabled for the clerk, so the clerk's macro list comes back
                // empty.
                Macros macros = new Macros();
                Assert.True(macros.AddNew(0, db), Errors(db));
                macros.Name = "Month end";
                Assert.True(macros.Update(), Errors(db));
                DebitorCreditor person = new DebitorCreditor();
                person.AddNew(db);
                // The employee built further down uses this same code as its IdentityNumber, so
                // that employee refers to a party that exists.
                person.Code = "01001001";
                person.Name = "John Smith";
                Assert.True(person.Update(), Errors(db));
                // The department "Sales" with the title "Manager" is what the employee refers to
                // later, so that employee names a department and title that exist.
                EmployeeDepartment staff = new EmployeeDepartment();
                Assert.True(staff.AddNew(0, db), Errors(db));
                staff.Name = "Sales";
                // The position titles are filled into the in-memory table that the department
                // holds, and they are stored together with the department by staff.Update.
                DataTable titles = staff.GetDataTableEmployeePositionTitle();
                titles.Rows.Add(titles.NewRow());
                titles.Rows[0]["Name"] = "Manager";
                Assert.True(staff.Update(), Errors(db));
                CashflowCategories category = new CashflowCategories();
                Assert.True(category.AddNew(0, db), Errors(db));
                category.CashflowComment = "Receipts";
                Assert.True(category.Update(), Errors(db));
                // A cash flow account is registered for account ID 1, so the cash flow report
                // further down has an account to report on.
                CashflowAccounts cash = new CashflowAccounts();
                Assert.True(cash.AddNew(db), Errors(db));
                cash.OA_AccountsID = 1;
                Assert.True(cash.Update(), Errors(db));
                for (int day = 10; day <= 12; day++)   // the 10th opens the books, before the report's period
                {
                    Transaction t = new Transaction();
                    Assert.True(t.AddNew(db, true), Errors(db));
                    t.TransactionDate = new DateTime(2026, 3, day);
                    t.EntriesListView.Rows[0]["Account"] = "1110";
                    // Only the second day's first entry is tagged with a cash flow category; the
                    // other days' entries carry no category.
                    if (day == 11) t.EntriesListView.Rows[0]["Cash flow"] = "{Rec}";
                    t.EntriesListView.Rows.Add(t.EntriesListView.NewRow());
                    t.EntriesListView.Rows[1]["Account"] = "1210";
                    // Each day credits 50 to 1210, while row 0 names 1110 with no amount;
                    // Update(true, true) must accept the pair, as the assertion requires.
                    t.EntriesListView.Rows[1]["Credit amount"] = 50;
                    Assert.True(t.Update(true, true), Errors(db));
                }
                // db is replaced by a new administrator session, whose OA_UsersID is used near the
                // end of the test.
                db = Connect();
                Permissions permissions = new Permissions();
                DataTable list = new DataTable(), fields = new DataTable();
                // ListFillData fills both tables passed by reference; they are not used
                // afterwards.
                Assert.True(permissions.ListFillData(db, ref list, ref fields), Errors(db));
                // Get loads the clerk's permission lists into TableListDataTable,
                // ViewListDataTable, TaskListDataTable and MacroListDataTable. The row indexes
                // passed below come from these tables, so Get must run first.
                permissions.Get(0, clerk, db);
                // The read flag for OA_Items is stored as soon as this call returns, since the
                // DenyRead row is counted further down without any separate save for table
                // permissions.
                Assert.True(permissions.SetTabelReadPermission(RowOf(permissions.TableListDataTable, "TABLE_NAME", "OA_Items")), Errors(db));
                // The insert flag is set for OA_Employee, and the clerk's new employee is refused
                // later.
                Assert.True(permissions.SetTabelInsertPermission(RowOf(permissions.TableListDataTable, "TABLE_NAME", "OA_Employee")), Errors(db));
                // The insert condition limits the rows the clerk may add to OA_Comments to those
                // whose Comment starts with "Note".
                Assert.True(permissions.SetTabelInsertCondition(RowOf(permissions.TableListDataTable, "TABLE_NAME", "OA_Comments"), "<MainInfo SQL_WHERESring=\"[Comment] LIKE 'Note%'\" />"), Errors(db));
                int view = RowOf(permissions.ViewListDataTable, "ViewName", "ViewOA_Currencies");
                // The view condition is written into the row as XML. GetViewPermission later wraps
                // its SQL_WHERESring in parentheses and ANDs it with the caller's filter.
                permissions.ViewListDataTable.Rows[view]["XML_WHERE"] = "<MainInfo SQL_WHERESring=\"[Currency]='GEL'\" />";
                // This XML has no SQL_WHERESring attribute, and for it GetViewPermission yields
                // "WHERE 1=0".
                permissions.ViewListDataTable.Rows[RowOf(permissions.ViewListDataTable, "ViewName", "ViewOA_Banks")]["XML_WHERE"] = "<Filter />";
                // This filter keeps only cash flow categories whose Abridgment does not start with
                // '{'.
                permissions.ViewListDataTable.Rows[RowOf(permissions.ViewListDataTable, "ViewName", "ViewOA_CashflowCategories")]["XML_WHERE"] = "<MainInfo SQL_WHERESring=\"[Abridgment] NOT LIKE '{%'\" />";
                // The update condition applies when an existing comment is saved through the
                // clerk's session.
                permissions.ViewListDataTable.Rows[RowOf(permissions.ViewListDataTable, "ViewName", "ViewOA_Comments")]["Update condition XML_WHERE"] = "<MainInfo SQL_WHERESring=\"[Comment] LIKE 'Note%'\" />";
                // View conditions are edited directly in ViewListDataTable and reach the database
                // only through UpdateViewPermission.
                Assert.True(permissions.UpdateViewPermission(), Errors(db));
                // Task and macro flags are toggled by row index, and each kind then needs its own
                // Update call to be stored.
                Assert.True(permissions.SetTaskPemission(RowOf(permissions.TaskListDataTable, "MenuText", "Journal")), Errors(db));
                Assert.True(permissions.UpdateTaskPermission(), Errors(db));
                Assert.True(permissions.SetMacrosPemission(RowOf(permissions.MacroListDataTable, "Name", "Month end")), Errors(db));
                Assert.True(permissions.UpdateMacroPermission(), Errors(db));
                Assert.Equal(1L, Count(demo, "SELECT COUNT(*) FROM OA_TablePermissions WHERE TableName='OA_Items' AND DenyRead=1 AND OA_UsersID=" + clerk));

                // The clerk connects only after every permission above has been stored.
                DataBase session = Connect("clerk", "pw");
                Assert.False(session.UserIsAdministrator);
                // The refused read is recorded as 51019, the first entry in the clerk session's
                // error list.
                Assert.False(session.IsTableReadable("OA_Items", "ViewOA_Items"));
                Assert.Equal(51019, session.ErrorNumber(0));
                // A table with no permission row for the clerk stays readable.
                Assert.True(session.IsTableReadable("OA_Accounts"));
                // Worked example: the view condition [Currency]='GEL' and the caller's Name<>''
                // give "WHERE ([Currency]='GEL') AND (Name<>'')".
                Assert.Equal("WHERE ([Currency]='GEL') AND (Name<>'')", session.GetViewPermission("ViewOA_Currencies", "Name<>''"));
                DPCC period = new DPCC();
                // Structure is read into p, changed and then assigned back at the end. If the
                // structure is a value type, edits to p alone would not reach period.
                period.ClearStruc();
                DPCCstruct p = period.Structure;
                // The period starts on the second day of postings and runs to the month's end,
                // split by month, so the report has one month column and Total.
                p.DiapazonStartDate = new DateTime(2026, 3, 11);
                p.Date = p.DiapazonEndDate = new DateTime(2026, 3, 31);
                p.DiapazonSplitPeriod = SplitPeiodTypeENUM.Month;
                period.Structure = p;
                // Select returns the row whose Comment is 'No category turns'; the [0] throws if
                // the row is absent. Worked numbers: the second and third days each credit 50
                // within the period, so 50 + 50 = 100. The first day falls before the start date
                // and is not counted.
                DataRow none = new Cashflow().GetDataTable(session, period, 1).Select("Comment='No category turns'")[0];
                Assert.Equal("100:100", none["2026.03"] + ":" + none["Total"]);   // with every category hidden, all the month's turns stand under no category
                Assert.Equal("WHERE 1=0", session.GetViewPermission("ViewOA_Banks", "Name<>''"));   // a permission without its condition lets no row through
                // Adding to OA_Items, whose read is denied, is not enabled for the clerk.
                Assert.False(session.IsActionEnable(ActionTypeENUM.ActionType_Addnew, "ViewOA_Items", "OA_Items"));
                Comments comment = new Comments();
                Assert.True(comment.AddNew(session), Errors(session));
                comment.Comment = "Secret";
                // "Secret" does not match LIKE 'Note%', so the insert condition refuses the save.
                Assert.False(comment.Update());
                // Errors accumulate in the session; the earlier read refusal is still in the list,
                // so the newest error is read at ErrorsCount() - 1.
                Assert.Equal(51018, session.ErrorNumber(session.ErrorsCount() - 1));
                comment.Comment = "Note: cash desk";
                Assert.True(comment.Update(), Errors(session));
                // The refused save left no row behind, and only the matching comment was stored.
                Assert.Equal(1L, Count(demo, "SELECT COUNT(*) FROM OA_Comments"));
                Comments saved = new Comments();
                Assert.True(saved.Get(comment.ID, session), Errors(session));
                saved.Comment = "Secret";
                Assert.False(saved.Update());   // the view's update condition binds a one-table save too
                Employee emp = new Employee();   // edit rights without add rights refuse a new employee
                Assert.True(emp.AddNew(session), Errors(session));
                emp.IdentityNumber = "01001001"; emp.Department = "Sales"; emp.PositionTitle = "Manager";
                // The refusal leaves OA_Employee empty, as the count that follows checks.
                Assert.False(emp.Update());
                Assert.Equal(0L, Count(demo, "SELECT COUNT(*) FROM OA_Employee"));
                // Journal is disabled for the clerk, so only Reports is left in the session's task
                // menu.
                Assert.Equal("Reports", session.TaskMenu.Rows[0]["MenuText"]);
                Assert.Equal(1, session.TaskMenu.Rows.Count);
                // The disabled macro is hidden from the clerk's macro list.
                Assert.Equal(0, new Macros().GetDataTable(session).Rows.Count);
                // A permission row is inserted directly for the administrator's own user, with an
                // empty condition on the banks view.
                demo.Scalar("INSERT INTO OA_ViewPermissions (OA_UsersID,ViewName,XML_WHERE) VALUES (" + db.OA_UsersID + ",'ViewOA_Banks','')");
                // A caller's filter that already begins with WHERE comes back unchanged, with no
                // second WHERE added.
                Assert.Equal("WHERE Name<>''", Connect().GetViewPermission("ViewOA_Currencies", "WHERE Name<>''"));   // an administrator keeps the caller's filter
                // The administrator's row is removed so that the total checked below covers only
                // what the Restore calls clear.
                demo.Scalar("DELETE FROM OA_ViewPermissions WHERE OA_UsersID=" + db.OA_UsersID);
                // The && chain short-circuits, so if one restore returns false, the ones after it
                // do not run.
                Assert.True(permissions.RestoreTablePermissions() && permissions.RestoreViewPermissions() && permissions.RestoreTaskPermissions() && permissions.RestoreMacroPermissions(), Errors(db));
                // The four counts are summed in one query, and a total of 0 means every permission
                // table is empty after the restores.
                Assert.Equal(0L, Count(demo, "SELECT (SELECT COUNT(*) FROM OA_TablePermissions)+(SELECT COUNT(*) FROM OA_ViewPermissions)+(SELECT COUNT(*) FROM OA_MenuDesable)+(SELECT COUNT(*) FROM OA_MacroDesable)"));
            }
        }

        /// <summary>
        /// Gets or creates the supplier and the item, then accepts 10 units of the item at Price
        /// with 0 VAT. Calling this twice reuses the same supplier and item.
        /// </summary>
        static void Accept(DataBase db, DateTime Date, double Price)
        {
            DebitorCreditor dc = new DebitorCreditor();
            // Get returns false when the code is absent, and only then are the party and its row
            // created.
            if (!dc.Get("206033754", db))
            {
                dc.AddNew(db);
                dc.Code = "206033754";
                dc.Name = "Supplier";
                Assert.True(dc.Update(), Errors(db));
            }
            Item item = new Item();
            // The item is looked up by code the same way, so a second receipt adds to the same
            // item and its account.
            if (!item.GetByCode("00001", db))
            {
                item.AddNew(db);
                item.Code = "00001";
                item.Name = "Goods";
                item.RegisterParentAccount = "1610";
                Assert.True(item.Update(), Errors(db));
            }
            AcceptOperation op = new AcceptOperation();
            op.AddNew(db);
            op.SellerCode = "206033754";
            op.DocumentDate = Date;
            DataTable items = op.GetDataTableItems();
            // Rows.Add() with no arguments appends an empty row, which the following lines fill.
            items.Rows.Add();
            items.Rows[0]["Code"] = "00001";
            items.Rows[0]["Quantity"] = 10;
            items.Rows[0]["Price"] = Price;
            items.Rows[0]["VATRate"] = 0;
            // The entries are created before Update, so they exist when the operation is saved.
            Assert.True(op.CreateTransactionEntries(), Errors(db));
            Assert.True(op.Update(), Errors(db));
        }

        [Fact]
        public void RecalculatePrimeCostTakesABackdatedReceiptFirst()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                // First receipt on the 10th: 10 units at 2, worth 20.
                Accept(db, new DateTime(2026, 1, 10), 2);
                // The item's stock account is found through the join on OA_ItemsID.
                string goods = demo.Scalar("SELECT a.Account FROM OA_Accounts a JOIN OA_Items i ON i.OA_ItemsID=a.OA_ItemsID WHERE i.Code='00001'").ToString();
                Transaction t = new Transaction();
                t.AddNew(db, true);
                t.TransactionDate = new DateTime(2026, 1, 20);
                t.EntriesListView.Rows[0]["Account"] = "1110";
                t.EntriesListView.Rows.Add(t.EntriesListView.NewRow());
                t.EntriesListView.Rows[1]["Account"] = goods;
                // The write-off credits 5 units from the goods account on the 20th; row 0 names
                // 1110 as the other side.
                t.EntriesListView.Rows[1]["Credit quantity"] = 5;
                Assert.True(t.Update(true, true), Errors(db));
                // The query joins Quantity:Equivalent for each entry of the write-off in
                // SequenceNumber order.
                string writeOff = "SELECT group_concat(e.Quantity || ':' || e.Equivalent) FROM (SELECT * FROM OA_Entries WHERE OA_TransactionsID=" + t.ID + " ORDER BY SequenceNumber) e";
                // Before recalculation the 5 units cost 2 each, so 5 × 2 = 10.
                Assert.Equal("0.0:10.0,-5.0:-10.0", demo.Scalar(writeOff));

                // A backdated receipt on the 5th: 10 units at 4, worth 40.
                Accept(db, new DateTime(2026, 1, 5), 4);
                DPCC period = new DPCC { DiapazonStartDate = new DateTime(2026, 1, 1), DiapazonEndDate = new DateTime(2026, 2, 1) };
                new Recalculate().PrimeCost(db, goods, period);
                Assert.False(db.IsError(), Errors(db));
                // The earlier receipt now comes first, so the write-off costs 5 × 4 = 20.
                Assert.Equal("0.0:20.0,-5.0:-20.0", demo.Scalar(writeOff));
                // The other write-off methods of the account: LIFO takes the receipt of the 10th,
                // average costing (20 + 40) / 20 a unit.
                demo.Scalar("UPDATE OA_Accounts SET WriteOffMethod=2 WHERE Account='" + goods + "'");
                new Recalculate().PrimeCost(db, goods, period);
                // Worked numbers: 5 × 2 = 10.
                Assert.Equal("0.0:10.0,-5.0:-10.0", demo.Scalar(writeOff));
                demo.Scalar("UPDATE OA_Accounts SET WriteOffMethod=3 WHERE Account='" + goods + "'");
                new Recalculate().PrimeCost(db, goods, period);
                // Worked numbers: 60 / 20 = 3 a unit, so 5 × 3 = 15.
                Assert.Equal("0.0:15.0,-5.0:-15.0", demo.Scalar(writeOff));
                Assert.False(db.IsError(), Errors(db));
                // Each of the three PrimeCost calls writes one log row.
                Assert.Equal(3L, Count(demo, "SELECT COUNT(*) FROM OA_Log WHERE Action='Recalculate writeoff'"));
            }
        }

        [Fact]
        public void CommentsDiaryDocumentsTableBrowsMacroCodeAndTools()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();

                Comments comment = new Comments();
                Assert.True(comment.AddNew(db), Errors(db));
                comment.Comment = "Check the VAT";
                Assert.True(comment.Update(), Errors(db));
                // Get reloads the saved row, so the text is read back from the database rather
                // than from the object's own field.
                Assert.True(comment.Get(comment.ID, db), Errors(db));
                Assert.Equal("Check the VAT", comment.Comment);
                Assert.Equal(1, comment.GetDataTable(db).Rows.Count);
                Assert.True(comment.Delete(comment.ID, db), Errors(db));
                Assert.Equal(0L, Count(demo, "SELECT COUNT(*) FROM OA_Comments"));

                Diary diary = new Diary();
                Assert.True(diary.AddNew(db), Errors(db));
                diary.Task = "Close the month";
                diary.DiaryDate = new DateTime(2026, 1, 31);
                Assert.True(diary.Update(), Errors(db));
                // The table holds only this one diary row, so its ID is read directly.
                int diaryID = Convert.ToInt32(demo.Scalar("SELECT OA_DiaryID FROM OA_Diary"));
                Assert.True(diary.Get(diaryID, db), Errors(db));
                Assert.Equal(new DateTime(2026, 1, 31), diary.DiaryDate);
                diary.Done = true;
                Assert.True(diary.Update(), Errors(db));
                // The Done flag is stored as 1.
                Assert.Equal(1L, Count(demo, "SELECT Done FROM OA_Diary"));
                // Two dedicated days, the 1st and the 2nd, are added; each needs its own
                // AddNew_DiaryDedicatedDays before its Update.
                foreach (int day in new[] { 1, 2 })
                {
                    Assert.True(diary.AddNew_DiaryDedicatedDays(db), Errors(db));
                    diary.DiaryDedicatedDaysDate = new DateTime(2026, 1, day);
                    Assert.True(diary.Update_DiaryDedicatedDays(), Errors(db));
                }
                // Adding dedicated days leaves the diary's own ID unchanged.
                Assert.Equal(diaryID, diary.ID);
                Assert.True(diary.Get_DiaryDedicatedDays(db), Errors(db));
                Assert.Equal(2, diary.DiaryDedicatedDaysDataTable.Rows.Count);
                // The day deleted through IDDiaryDedicatedDays is the 1st, as the remaining row
                // shows.
                Assert.True(diary.Delete_DiaryDedicatedDays(diary.IDDiaryDedicatedDays, db), Errors(db));
                Assert.Equal(new DateTime(2026, 1, 2), demo.Scalar("SELECT Date FROM OA_DiaryDedicatedDays"));
                Assert.Equal(1, diary.GetDataTable(db).Rows.Count);
                Assert.True(diary.Delete(diaryID, db), Errors(db));
                Assert.Equal(0L, Count(demo, "SELECT COUNT(*) FROM OA_Diary"));

                BinaryDocuments document = new BinaryDocuments();
                Assert.True(document.AddNew(db), Errors(db));
                document.Comment = "Scan";
                document.Type = "pdf";
                document.Image = new byte[] { 1, 2, 3 };
                Assert.True(document.Update(), Errors(db));
                Assert.True(document.Get(document.ID, db), Errors(db));
                // xUnit compares arrays element by element, so this checks that the three bytes
                // round-trip.
                Assert.Equal(new byte[] { 1, 2, 3 }, document.Image);
                Assert.Equal(1, document.GetDataTable(db).Rows.Count);
                Assert.True(document.Delete(document.ID, db), Errors(db));

                TableBrows brows = new TableBrows { ViewName = "ViewOA_Comments", TableName = "OA_Comments", IDFieldName = "OA_CommentsID" };
                Assert.True(brows.AddNew(db), Errors(db));
                Assert.True(brows.Update(), Errors(db));
                Assert.True(brows.Get(brows.ID, db), Errors(db));
                DataTable rows = new DataTable();
                Assert.True(brows.ListFillData(db, ref rows), Errors(db));
                // The list holds one row, the one saved just above.
                Assert.Equal(1, rows.Rows.Count);
                Assert.True(brows.Delete(brows.ID, db), Errors(db));

                Macros macros = new Macros();
                Assert.True(macros.AddNew(0, db), Errors(db));
                macros.Name = "Month end";
                Assert.True(macros.Update(), Errors(db));
                Macro macro = new Macro();
                Assert.True(macro.Get("Month end", db), Errors(db));
                macro.MacroCode.Rows.Add();
                macro.MacroCode.Rows[0]["Command line"] = "RUN";
                macro.MacroCode.Rows.Add();
                // The second row gets only a SequenceNumber, and it is stored as well: after the
                // reload there are two rows, with RUN first.
                macro.MacroCode.Rows[1]["SequenceNumber"] = 1;
                Assert.True(macro.Update(), Errors(db));
                Assert.True(macro.Get("Month end", db), Errors(db));
                Assert.Equal("RUN:2", macro.MacroCode.Rows[0]["Command line"] + ":" + macro.MacroCode.Rows.Count);
                Assert.True(macro.Update("secret"), Errors(db));   // protected: another program needs the password
                Macro viewer = new Macro { Visualisation = "viewer" };
                // A Macro with Visualisation set refuses the protected code without the password
                // and accepts it with the password.
                Assert.False(viewer.Get("Month end", db));
                Assert.True(viewer.Get("Month end", db, "secret"), Errors(db));
                Assert.Equal("RUN", viewer.MacroCode.Rows[0]["Command line"]);
                // The refused Get left an error in the list. It is cleared so the Errors helper
                // below counts only its own entry.
                db.ErrorClear();

                Tools tools = new Tools();
                // The setting is stored for the session's user.
                tools.SetSetting("Tests", "Key", "Value", db);
                Assert.Equal("Value", tools.GetSetting("Tests", "Key", "", db));
                tools.SetSetting("Tests", "Key", "Everyone", db, false);   // the global value leaves the user's own
                Assert.Equal("Value", tools.GetSetting("Tests", "Key", "", db));
                // These extra flags read the global value instead of the user's own.
                Assert.Equal("Everyone", tools.GetSetting("Tests", "Key", "", db, false, false));
                Assert.Equal("GEL", tools.GetValue("Currency", "OA_Currencies", "OA_CurrenciesID=1", db));
                Assert.True(tools.IsRecordExists("OA_Currencies", "Currency='GEL'", db));
                Assert.Single(tools.GetDataTable(db, "ViewOA_Currencies").Select("Currency='GEL'"));
                Assert.True(tools.RunSQLCommand(db, "UPDATE OA_Currencies SET Name='Lari' WHERE OA_CurrenciesID=1"));
                Assert.Equal("Lari", demo.Scalar("SELECT Name FROM OA_Currencies WHERE Currency='GEL'"));
                Assert.True(tools.DBTableFieldExists(db, "OA_Currencies", "Currency"));
                // The thread's cultures are saved and restored in finally, so a failure here does
                // not leave other tests running under de-DE.
                System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture, uiCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
                try
                {   // a German number, with German or English texts, keeps its fraction in SQL
                    System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("de-DE");
                    // Under de-DE, 1234.5.ToString() gives "1234,5", and SQLNumber turns it back
                    // into "1234.5".
                    Assert.Equal("1234.5", new Tools().SQLNumber(1234.5.ToString()));
                    // Only the UI culture changes to English here, while the number culture stays
                    // German.
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
                    Assert.Equal("1234.5", new Tools().SQLNumber(1234.5.ToString()));
                }
                finally
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                    System.Threading.Thread.CurrentThread.CurrentUICulture = uiCulture;
                }
                tools.DBBeginTransaction(db);
                Assert.True(tools.RunSQLCommand(db, "UPDATE OA_Currencies SET Name='X'"));
                // The rollback undoes the update made inside the transaction, so the name stays
                // "Lari".
                tools.DBRollbackTransaction(db);
                Assert.Equal("Lari", demo.Scalar("SELECT Name FROM OA_Currencies WHERE Currency='GEL'"));
                DataTable months = new DataTable();
                // A range of three whole months gives three month descriptions plus Total; the end
                // date adds no column of its own.
                Assert.True(tools.GetSplitPeriods("Month", new DateTime(2026, 1, 1), new DateTime(2026, 4, 1), ref months));
                Assert.Equal("2026.01,2026.02,2026.03,Total", string.Join(",", Array.ConvertAll(months.Select(), r => r["Description"].ToString())));
                // A five-day split that starts on the 25th of a 30-day month.
                DataTable fiveDays = new DataTable();
                Assert.True(tools.GetSplitPeriods("FiveDay", new DateTime(2026, 4, 25), new DateTime(2026, 5, 10), ref fiveDays));
                // The second period begins on the first of the next month, so the first period
                // runs from the 25th to the month's end, six days rather than five.
                Assert.Equal(new DateTime(2026, 5, 1), fiveDays.Rows[1]["FromDate"]);
                // Multiplication binds before the subtraction and addition around it.
                Assert.Equal("5", Tools.Calculate("10-2*3+1"));
                // Only the value of the SQL_WHERESring attribute is returned, with no WHERE
                // keyword.
                Assert.Equal("[A]=1", tools.GetWHERE_From_FilterXML("<MainInfo SQL_WHERESring=\"[A]=1\" />"));

                DatabaseTools databaseTools = new DatabaseTools();
                Assert.True(databaseTools.DBTableNames(db.DBCeConnection).Rows.Count > 10);
                Assert.True(databaseTools.DBTableColumnNames("OA_Currencies", db.DBCeConnection).Rows.Count >= 3);

                Errors errors = new Errors();
                // Errors works on the list held by db; ErrorNumber(db) takes no index and reads
                // the single entry.
                errors.ErrorAdd(db, 51016, "", "Comment", "", ErrorTypeENUM.ErrorType_Error, "", "", "");
                Assert.Equal(1, errors.ErrorsCount(db));
                Assert.Equal(51016, errors.ErrorNumber(db));
                Assert.NotEqual("", new ErrorDescriptions().GetErrorDescription(51016));
                errors.ErrorClear(db);
                Assert.False(errors.IsError(db));

                OperationPeriod period = new OperationPeriod();
                Assert.True(period.CheckDate(new DateTime(2026, 1, 1), db), Errors(db));
                // A date outside the administrator's operation period is refused.
                Assert.False(period.CheckDate(new DateTime(1990, 1, 1), db));
            }
        }

        /// <summary>
        /// Posts one pair of entries, a credit of 5 to 1210 with 1110 on the other side, at the
        /// given date and time, and returns the transaction's ID.
        /// </summary>
        static int Post(DataBase db, DateTime Date)
        {
            Transaction t = new Transaction();
            t.AddNew(db, true);
            t.TransactionDate = Date;
            t.EntriesListView.Rows[0]["Account"] = "1110";
            t.EntriesListView.Rows.Add(t.EntriesListView.NewRow());
            t.EntriesListView.Rows[1]["Account"] = "1210";
            t.EntriesListView.Rows[1]["Credit amount"] = 5;
            Assert.True(t.Update(true, true), Errors(db));
            return t.ID;
        }

        [Fact]
        public void ToolsMoveATransactionUpAndDownWithinItsDay()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                // Both transactions fall on the same day, five seconds apart, so they sort first
                // then second.
                int first = Post(db, new DateTime(2026, 1, 10, 10, 0, 0)), second = Post(db, new DateTime(2026, 1, 10, 10, 0, 5));
                // The list is built by hand with the columns the move methods read: the ID, the
                // transaction date and SortType.
                DataTable list = new DataTable();
                list.Columns.Add("OA_TransactionsID", typeof(int));
                list.Columns.Add("Transaction date", typeof(DateTime));
                list.Columns.Add("SortType", typeof(int));
                list.Rows.Add(first, new DateTime(2026, 1, 10, 10, 0, 0), 1);
                list.Rows.Add(second, new DateTime(2026, 1, 10, 10, 0, 5), 1);
                string warning = "", order = "SELECT group_concat(OA_TransactionsID) FROM (SELECT * FROM OA_Transactions ORDER BY TransactionDate)";
                // Moving the row at index 1 up puts second before first. Any warning comes back by
                // reference and is added to the failure message.
                Assert.True(new Tools().MoveTransactionUp(db, list, 1, ref warning), warning + Errors(db));
                // Ordering by TransactionDate shows the new order, so the move changes the stored
                // dates.
                Assert.Equal(second + "," + first, demo.Scalar(order));
                // The hand-built list is rewritten to match the new order, with second first and
                // first one second later, before the next move.
                list.Rows[0].ItemArray = new object[] { second, new DateTime(2026, 1, 10, 10, 0, 0), 1 };
                list.Rows[1].ItemArray = new object[] { first, new DateTime(2026, 1, 10, 10, 0, 1), 1 };
                Assert.True(new Tools().MoveTransactionDown(db, list, 0, ref warning), warning + Errors(db));
                // Moving index 0 down restores the original order.
                Assert.Equal(first + "," + second, demo.Scalar(order));
            }
        }

        [Fact]
        public void UsersOperPeriodsParametersLogMenuAndMacros()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();

                Users user = new Users();
                // AddClerk's returned ID is not used; the user is loaded by name instead.
                AddClerk(db);
                Assert.True(user.Get("clerk", db), Errors(db));
                // Get returns the stored password as plain text.
                Assert.Equal("pw", user.Password);
                user.Comment = "Cash desk";
                Assert.True(user.Update(), Errors(db));
                Assert.Equal("Cash desk", demo.Scalar("SELECT Comment FROM OA_Users WHERE UserName='clerk'"));
                Assert.Single(user.GetDataTable(db).Select("UserName='clerk'"));
                DataBase session = Connect("clerk", "pw");
                Assert.Equal(DemoDatabase.Path_, session.DatabaseName);
                Assert.Equal("clerk", new Users().GetDataTable(session).Rows[0]["UserName"]);
                // The clerk's session lists only the clerk's own user row.
                Assert.Single(new Users().GetDataTable(session).Rows);
                Users self = new Users();
                Assert.True(self.Get("clerk", session), Errors(session));
                self.Password = self.ConfirmPassword = "new";
                Assert.True(self.Update(), Errors(session));
                // After the clerk changes its own password, the session's OA_UserPassword holds
                // the new value.
                Assert.Equal("new", session.OA_UserPassword);
                // Connect asserts success, so this call checks that the new password logs in.
                Connect("clerk", "new");

                OperPeriods period = new OperPeriods();
                // The period belongs to the clerk, whose ID was loaded into user above.
                period.OA_UsersID = user.ID;
                Assert.True(period.AddNew(db), Errors(db));
                period.Type = "M";
                period.Comment = "Current month";
                Assert.True(period.Update(), Errors(db));
                Assert.Equal("M", demo.Scalar("SELECT Type FROM OA_OperPeriods WHERE OA_UsersID=" + user.ID));
                Assert.True(period.Get(period.ID, db), Errors(db));
                Assert.Equal("Current month", period.Comment);
                DataTable periods = new DataTable(), fields = new DataTable();
                Assert.True(period.ListFillData(db, ref periods, ref fields), Errors(db));
                Assert.True(period.Delete(period.ID, db), Errors(db));
                Assert.Equal(0L, Count(demo, "SELECT COUNT(*) FROM OA_OperPeriods WHERE OA_UsersID=" + user.ID));

                Parameters parameters = new Parameters();
                Assert.True(parameters.Get(db), Errors(db));
                Assert.Equal("GEL", parameters.RegisterCurrency);
                parameters.ComboButtonListItemsCount = 20;
                Assert.True(parameters.Update(), Errors(db));
                Assert.Equal(20L, Count(demo, "SELECT ComboButtonListItemsCount FROM OA_Parameters"));
                // ClearLog removes the log rows, including the LogIn rows written by this test's
                // connections.
                Assert.True(parameters.ClearLog(db), Errors(db));
                Assert.Equal(0L, Count(demo, "SELECT COUNT(*) FROM OA_Log WHERE Action='LogIn'"));

                Log log = new Log();
                log.AddNew(db, "Test", "A comment", "Tests", "OA_Users");
                // The highest ID among the 'Test' rows is the entry just added.
                int logID = Convert.ToInt32(demo.Scalar("SELECT MAX(OA_LogID) FROM OA_Log WHERE Action='Test'"));
                Assert.True(log.Get(logID, db), Errors(db));
                Assert.Equal("A comment", log.Comment);
                DataTable logs = new DataTable();
                Assert.True(log.ListFillData(db, ref logs), Errors(db));
                Assert.True(log.Delete(logID, db), Errors(db));

                Macros macros = new Macros();
                Assert.True(macros.AddNew(0, db), Errors(db));
                macros.Name = "Month end";
                Assert.True(macros.Update(), Errors(db));
                Assert.True(macros.Get("Month end", db), Errors(db));
                Assert.Equal(1, macros.GetDataTable(db).Rows.Count);

                TaskMenu menu = new TaskMenu();
                Assert.True(menu.AddNew(0, db), Errors(db));
                menu.MenuText = "Reports";
                Assert.True(menu.Update(), Errors(db));
                int parent = menu.ID;
                // The second entry is added under Reports, so it is a child of the first.
                Assert.True(menu.AddNew(parent, db), Errors(db));
                menu.MenuText = "Balance";
                menu.FormName = "FormBalance";
                Assert.True(menu.Update(), Errors(db));
                Assert.True(menu.Get(menu.ID, db), Errors(db));
                // Parent returns the parent entry's text, not its ID.
                Assert.Equal("Reports", menu.Parent);
                Assert.Equal(2, menu.GetDataTable(db).Rows.Count);
                // A new session's task menu holds both entries.
                Assert.Equal(2, Connect().TaskMenu.Rows.Count);
                // Deleting an entry that still has a child is refused.
                Assert.False(new TaskMenu().Delete(parent, db));
                Assert.True(menu.Delete(menu.ID, db), Errors(db));
                Assert.True(menu.Delete(parent, db), Errors(db));
                Assert.True(macros.Delete(macros.ID, db), Errors(db));
                // The user is deleted by name, after the operation period above has already been
                // removed.
                Assert.True(user.Delete("clerk", db), Errors(db));
                Assert.Equal(0L, Count(demo, "SELECT COUNT(*) FROM OA_Users WHERE UserName='clerk'"));
            }
        }
        [Fact]
        public void EvaluationCopyRefusesADatabaseOverItsLimits()
        {
            using (var demo = new DemoDatabase())
            {
                // The recursive CTE inserts 31 parties, D1 to D31, which is enough for the
                // connection below to be refused with 51205.
                demo.Scalar("WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i+1 FROM n WHERE i<31) INSERT INTO OA_DebitorCreditor (Code,Name) SELECT 'D' || i, 'Party ' || i FROM n");
                DataBase db = new DataBase();
                Assert.False(db.DatabaseConnection(DemoDatabase.Path_, "sa", "", false, true, 0x0FFB, 0, false, false, ""));
                Assert.Equal(51205, db.ErrorNumber(0));
                // The SQL Server path is refused by the evaluation copy before any connection is made.
                DataBase server = new DataBase();
                // This overload takes a server connection; its refusal is also recorded as 51205.
                Assert.False(server.DatabaseConnection("127.0.0.1", false, "user", "password", "Accounting", 5, 30, "sa", ""));
                Assert.Equal(51205, server.ErrorNumber(0));
            }
        }

        [Fact]
        public void UsersRefuseTheAdministratorsDepartmentAMismatchedPasswordAndSelfDeletion()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                Users user = new Users();
                Assert.True(user.AddNew(db), Errors(db));
                user.UserName = "boss";
                // A user without a department is refused with 51083.
                Assert.False(user.Update());
                Assert.Equal(51083, db.ErrorNumber(0));
                user.OA_DepartmentsID = AddDepartment(db);
                user.Password = "a";
                user.ConfirmPassword = "b";
                // Mismatched passwords are refused with 51082. The earlier error stays in the
                // list, so this one is at index 1.
                Assert.False(user.Update());
                Assert.Equal(51082, db.ErrorNumber(1));
                // The administrator is logged in as sa, and deleting sa is refused with 51084, at
                // index 2.
                Assert.False(user.Delete("sa", db));
                Assert.Equal(51084, db.ErrorNumber(2));
                // None of the refusals stored a row for "boss".
                Assert.Equal(0L, Count(demo, "SELECT COUNT(*) FROM OA_Users WHERE UserName='boss'"));
            }
        }

        [Fact]
        public void OperationPeriodOfAUserBindsItsDatesAndItsChanges()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                OperPeriods period = new OperPeriods();
                period.OA_UsersID = AddClerk(db);
                Assert.True(period.AddNew(db), Errors(db));
                period.Type = "M";
                // Type "M" gives the clerk a monthly operation period.
                Assert.True(period.Update(), Errors(db));

                DataBase session = Connect("clerk", "pw");
                OperationPeriod check = new OperationPeriod();
                // Today falls inside the clerk's period, while a date two months back is refused
                // with 51071.
                Assert.True(check.CheckDate(DateTime.Now, session), Errors(session));
                Assert.False(check.CheckDate(DateTime.Now.AddMonths(-2), session));
                Assert.Equal(51071, session.ErrorNumber(0));
                Assert.True(period.Get(period.ID, session), Errors(session));
                period.Type = "U";
                // The clerk may not change its own period; the refusal with 51072 is the second
                // error, and the stored type stays "M".
                Assert.False(period.Update());
                Assert.Equal(51072, session.ErrorNumber(1));
                Assert.Equal("M", demo.Scalar("SELECT Type FROM OA_OperPeriods WHERE OA_UsersID=" + period.OA_UsersID));
            }
        }

        [Fact]
        public void CommentsListRefreshTakesItsFilterWithinTheUsersComments()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                Comments comment = new Comments();
                foreach (string text in new[] { "VAT 18%", "Close the month" })
                {
                    Assert.True(comment.AddNew(db), Errors(db));
                    comment.Comment = text;
                    Assert.True(comment.Update(), Errors(db));
                }
                // This row belongs to user 2, not to the administrator.
                demo.Scalar("INSERT INTO OA_Comments (OA_UsersID,Comment) VALUES (2,'VAT of another user')");
                DataTable list = comment.GetDataTable(db);
                // GetDataTable lists only the session user's comments, so the row of user 2 is
                // left out.
                Assert.Equal(2, list.Rows.Count);
                // The filter applies within the user's comments, so only "VAT 18%" matches, not
                // the other user's VAT comment.
                Assert.True(comment.ListRefresh(ref list, "[Comment] LIKE 'VAT%'", ""), Errors(db));
                Assert.Single(list.Rows);
                Assert.Equal("VAT 18%", list.Rows[0]["Comment"]);
            }
        }

        [Fact]
        public void RecalculateEquivalentsRefusesConfirmedDocumentsAndRecalculatesTheOthers()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                Transaction t = new Transaction();
                t.AddNew(db, true);
                t.TransactionDate = new DateTime(2026, 1, 10);
                // The transaction is saved as documentally confirmed.
                t.TransactionDocumentalConfirm = true;
                t.EntriesListView.Rows[0]["Account"] = "1110";
                t.EntriesListView.Rows.Add(t.EntriesListView.NewRow());
                t.EntriesListView.Rows[1]["Account"] = "1210";
                t.EntriesListView.Rows[1]["Credit amount"] = 50;
                Assert.True(t.Update(true, true), Errors(db));
                DPCC period = new DPCC { DiapazonStartDate = new DateTime(2026, 1, 1), DiapazonEndDate = new DateTime(2026, 2, 1) };
                new Recalculate().Equivalents(db, period, "1");
                // Recalculation is refused for the confirmed transaction with 51173 and writes no
                // log row.
                Assert.Equal(51173, db.ErrorNumber(0));
                Assert.Equal(0L, Count(demo, "SELECT COUNT(*) FROM OA_Log WHERE Action='Recalculate Equivalens'"));

                // Unconfirmed, the entries are recalculated at the register currency's rate of 1.
                db.ErrorClear();
                demo.Scalar("UPDATE OA_Transactions SET DocumentalConfirm=0");
                // The equivalents are zeroed directly, so the values checked below come only from
                // the recalculation.
                demo.Scalar("UPDATE OA_Entries SET Equivalent=0");
                new Recalculate().Equivalents(db, period, "1");
                Assert.Equal("", Errors(db));
                // Worked numbers: 50 × 1 = 50 on one side and -50 on the other.
                Assert.Equal("50.0,-50.0", demo.Scalar("SELECT group_concat(Equivalent) FROM (SELECT Equivalent FROM OA_Entries ORDER BY SequenceNumber)"));
                Assert.Equal(1L, Count(demo, "SELECT COUNT(*) FROM OA_Log WHERE Action='Recalculate Equivalens'"));
            }
        }

        // HASP_Tools is internal to GalmeBex and the evaluation copy never calls it, so the test
        // reaches its HASP_Detect by reflection, as DORVOTRO_Tools.HASP_Detect would for a licensed copy.
        static bool HaspDetect(bool IsLocal, string IPAddress, out string Error)
        {
            // The type is looked up by its full name in the assembly that holds DORVOTRO_Tools.
            Type hasp = typeof(DORVOTRO_Tools).Assembly.GetType("GalmeBex.HASP_Tools");
            // HASP_Detect is static, so it is invoked with a null target; its result is unboxed to
            // bool.
            bool ok = (bool)hasp.GetMethod("HASP_Detect").Invoke(null, new object[] { IsLocal, IPAddress });
            // Both static fields are read with public and non-public flags. If a field is absent,
            // ?. gives null, which string concatenation treats as empty, so Error becomes "number
            // description".
            Error = hasp.GetField("ErrorNumber", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)?.GetValue(null)
                 + " " + hasp.GetField("ErrorDescription", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)?.GetValue(null);
            return ok;
        }

        [Fact]
        public void WithoutADongleTheLocalAndNetworkLicenceChecksRefuse()
        {
            string error;
            // The public DataBase.HASP_Detect answers true on the local check, while the internal
            // one refuses with 51108.
            Assert.True(new DataBase().HASP_Detect(true, ""));
            Assert.False(HaspDetect(true, "", out error));
            Assert.StartsWith("51108", error);

            // The licence manager's port comes from DorvotroHLM.txt in the temporary folder; it is
            // pointed at a port of 127.0.0.1 where nothing listens.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "DorvotroHLM.txt");
            // Any existing file is saved, so the finally block can put it back.
            string saved = System.IO.File.Exists(file) ? System.IO.File.ReadAllText(file) : null;
            // The file names the chosen port and two more keys, one per line.
            System.IO.File.WriteAllText(file, "Port(TCP):" + port + "\nOmitClientAddress:\nKeepAliveInterval(milliseconds):10\n");
            try
            {
                Assert.False(HaspDetect(false, "127.0.0.1", out error));
                Assert.StartsWith("51108", error);
                // The error text carries the port in brackets, which shows the network check used
                // the port from the file.
                Assert.Contains("[" + port + "]", error);
            }
            finally
            {
                // The file is restored if it existed before, or deleted if it did not.
                if (saved == null) System.IO.File.Delete(file); else System.IO.File.WriteAllText(file, saved);
            }
        }
    }
}

// Staff and payroll, fixed assets and cost accounting: each class through its
// own public methods against a fresh demo database, and the rules these rest on.
using System;
using System.Data;
using GalmeBex;
using OA_BusinessObject;
using Xunit;
using static OA.Tests.DemoDatabase;

namespace OA.Tests
{
    /// <summary>
    /// Six tests, each inside its own DemoDatabase, drive the business objects through their public
    /// calls. They then check the outcome twice: through the objects themselves and by raw SQL sent
    /// through demo.Scalar. Every assertion on a call passes Errors(db) as its message, so a
    /// failing step shows the errors the database object collected.
    /// </summary>
    public class StaffAssetsCostTests
    {
        /// <summary>
        /// Walks cost centre groups and cost centres through add, reread, edit, list and delete,
        /// then checks a refused cost unit and the cost centre criteria's XML round trip.
        /// </summary>
        [Fact]
        public void CostCentresGroupsAndUnits()
        {
            // The using block ends the demo's life when the test finishes, pass or fail.
            using (var demo = new DemoDatabase())
            {
                // Every business object below is handed this one handle; Update takes no handle,
                // so an object keeps the one it got from AddNew or Get.
                DataBase db = Connect();
                CostCentreGroup group = new CostCentreGroup();
                // New records follow one pattern: AddNew prepares an empty record, properties are
                // set, and Update writes it.
                Assert.True(group.AddNew(db), Errors(db));
                group.Name = "Shops";
                Assert.True(group.Update(), Errors(db));
                // Rereading by name before the second Update makes that Update edit the saved row;
                // the single-row check below proves no second group was inserted.
                Assert.True(group.Get("Shops", db), Errors(db));
                group.Comment = "retail";
                Assert.True(group.Update(), Errors(db));
                // The comment is read from the table itself rather than from the object, so the
                // test proves it was stored.
                Assert.Equal("retail", demo.Scalar("SELECT Comment FROM OA_CostCentreGroup WHERE Name='Shops'"));
                Assert.Single(group.GetDataTable(db, 0, "[Name]='Shops'").Rows);

                CostCentre centre = new CostCentre();
                // The first argument is the parent centre; ID 1 is the demo's root, read back
                // below as "Main warehouse".
                Assert.True(centre.AddNew(1, db), Errors(db));
                centre.CostCentreName = "Shop 1";
                centre.CostCentreGroupID = group.ID;
                centre.Address = "Main street 1";
                Assert.True(centre.Update(), Errors(db));
                // The centre object is reused by later Get calls, so the new ID is kept here for
                // the SQL checks and the delete.
                int shop = centre.ID;
                Assert.True(centre.Get(shop, db), Errors(db));
                Assert.Equal("Main warehouse", centre.ParentCostCentre);
                Assert.Equal("Shops", centre.CostCentreGroup);
                centre.Zip = "0100";
                Assert.True(centre.Update(), Errors(db));
                // "0100:1:1" is Zip, Level and Leaf joined: the zip keeps its leading zero as
                // text, the shop sits one level below the root, and it is a leaf.
                Assert.Equal("0100:1:1", demo.Scalar("SELECT Zip || ':' || Level || ':' || Leaf FROM OA_CostCentre WHERE OA_CostCentreID=" + shop));
                // Once the root has a child, its Leaf flag is stored as 0.
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT Leaf FROM OA_CostCentre WHERE OA_CostCentreID=1")));
                Assert.True(centre.Get("Shop 1", db), Errors(db));   // by name, the parent is read too
                Assert.Equal("Main warehouse", centre.ParentCostCentre);
                // Moved to the top, the shop leaves the warehouse a leaf again.
                Assert.True(centre.Get(shop, db), Errors(db));
                // A parent ID of 0 puts the centre at the top.
                centre.CostCentreParentID = 0;
                Assert.True(centre.Update(), Errors(db));
                // "1:0" is the root's Leaf, now 1 again, and the shop's Level, now 0.
                Assert.Equal("1:0", demo.Scalar("SELECT (SELECT Leaf FROM OA_CostCentre WHERE OA_CostCentreID=1) || ':' || Level FROM OA_CostCentre WHERE OA_CostCentreID=" + shop));
                Assert.Single(centre.GetDataTable(db, 0, "[Name]='Shop 1'").Rows);
                Assert.True(centre.Delete(shop, db), Errors(db));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_CostCentre WHERE Name='Shop 1'")));
                // The group is removed only after the centre that pointed at it has been deleted.
                Assert.True(group.Delete(group.ID, db), Errors(db));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_CostCentreGroup WHERE Name='Shops'")));

                // Cost units are managerial accounting: the evaluation copy has no such licence.
                CostUnit unit = new CostUnit();
                // The table is checked empty first, so the zero count after the refused save shows
                // that nothing was written.
                Assert.Empty(unit.GetDataTable(db, 0, "[Name]='Product A'").Rows);
                // AddNew itself succeeds; only Update refuses, and LastError gives the expected
                // code 51214.
                Assert.True(unit.AddNew(0, db), Errors(db));
                unit.CostUnitName = "Product A";
                Assert.False(unit.Update());
                Assert.Equal("51214", LastError(db));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_CostUnit WHERE Name='Product A'")));

                // The report criteria carry the chosen cost centres through their XML form.
                DPCC dpcc = new DPCC();
                // ClearStruc resets the criteria before the fields are set.
                dpcc.ClearStruc();
                // Assigning "0" reads back as an empty list.
                dpcc.CostCentreIDs = "0";
                Assert.Equal("", dpcc.CostCentreIDs);
                dpcc.CostCentreIDs = "1";
                dpcc.CostCentreForShow = "Main warehouse";
                dpcc.DiapazonStartDate = new DateTime(2026, 1, 1);
                // The structure is turned into XML and parsed back into a fresh structure, so each
                // compared field must survive both directions.
                DPCCstruct back = dpcc.SetXML_ToDPCCstruct(dpcc.GetXML_FromDPCCstruct(dpcc.Structure));
                // ShowCostCentreTab is never set in this test, yet it comes back True. The date
                // uses a fixed "yyyy-MM-dd" format, so the comparison does not depend on culture.
                Assert.Equal("1:Main warehouse:2026-01-01:True", back.CostCentreIDs + ":" + back.CostCentreForShow + ":" + back.DiapazonStartDate.ToString("yyyy-MM-dd") + ":" + back.ShowCostCentreTab);
            }
        }

        /// <summary>
        /// Covers departments, staff departments with position titles, employees and their yearly
        /// accrued rows, salary periods and results, salary accounts, and the accrued and result
        /// field definitions that add and drop table columns.
        /// </summary>
        [Fact]
        public void StaffDepartmentsEmployeesAndSalary()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                Departments dep = new Departments();
                // Parent 1 is the root department, checked below as "Administrators".
                Assert.True(dep.AddNew(1, db), Errors(db));
                dep.DepartmentName = "Accounting";
                Assert.True(dep.Update(), Errors(db));
                Assert.True(dep.Get("Administrators", db), Errors(db));   // the root keeps its place
                // Saving the root unchanged must still succeed.
                Assert.True(dep.Update(), Errors(db));
                Assert.True(dep.Get("Accounting", db), Errors(db));
                Assert.Equal("Administrators", dep.ParentDepartment);
                dep.DepartmentComment = "books";
                Assert.True(dep.Update(), Errors(db));
                // "books:1:1" joins the comment, whether SequenceNumber is positive (SQLite yields
                // 1 for true), and the level under the root.
                Assert.Equal("books:1:1", demo.Scalar("SELECT Comment || ':' || (SequenceNumber > 0) || ':' || Level FROM OA_Departments WHERE Name='Accounting'"));
                Assert.Single(dep.GetDataTable(db, 0, "[Name]='Accounting'").Rows);
                Assert.True(dep.Delete(dep.ID, db), Errors(db));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_Departments WHERE Name='Accounting'")));

                // A parent of 0 makes Sales a top-level staff department.
                EmployeeDepartment staff = new EmployeeDepartment();
                Assert.True(staff.AddNew(0, db), Errors(db));
                staff.Name = "Sales";
                // Position titles are edited in the DataTable the department hands out. The same
                // Update that saves the department stores them, as the EmployeePositions lookup
                // below confirms.
                DataTable titles = staff.GetDataTableEmployeePositionTitle();
                titles.Rows.Add(titles.NewRow());
                titles.Rows[0]["Name"] = "Manager";
                Assert.True(staff.Update(), Errors(db));
                Assert.True(staff.Get("Sales", db), Errors(db));
                staff.Comment = "shop floor";
                Assert.True(staff.Update(), Errors(db));
                Assert.Equal("shop floor", demo.Scalar("SELECT Comment FROM OA_EmployeeDepartment WHERE Name='Sales'"));
                Assert.Single(staff.GetDataTable(db, 0, "[Name]='Sales'").Rows);
                // The title row is stored under the new department's ID.
                Assert.Equal("Manager", new EmployeePositions().GetDataTable(db, 0, "[OA_EmployeeDepartmentID]=" + staff.ID).Rows[0]["Name"]);
                EmployeeDepartment floor = new EmployeeDepartment();
                // The staff department's ID as first argument makes Floor its child.
                Assert.True(floor.AddNew(staff.ID, db), Errors(db));
                floor.Name = "Floor";
                Assert.True(floor.Update(), Errors(db));
                Assert.True(floor.Get("Floor", db), Errors(db));   // by name, the parent is read too
                Assert.True(floor.Update(), Errors(db));
                // After a Get by name and a save, ParentID still points at Sales, so the parent
                // read by name was written back unchanged.
                Assert.Equal((long)staff.ID, Convert.ToInt64(demo.Scalar("SELECT ParentID FROM OA_EmployeeDepartment WHERE Name='Floor'")));
                Assert.True(floor.Delete(floor.ID, db), Errors(db));

                // The party's code is the identity number the employee is linked by. AddNew's
                // result is not checked here; only the save is.
                DebitorCreditor person = new DebitorCreditor();
                person.AddNew(db);
                person.Code = "01001001";
                person.Name = "John Smith";
                Assert.True(person.Update(), Errors(db));
                Employee emp = new Employee();
                Assert.True(emp.AddNew(db), Errors(db));
                emp.IdentityNumber = "01001001";
                // Department and title are given by name; Manager exists only under Sales at this
                // point.
                emp.Department = "Sales";
                emp.PositionTitle = "Manager";
                Assert.True(emp.Update(), Errors(db));
                // The employee's phone; another party has the same number, listed first.
                demo.Scalar("INSERT INTO OA_DebitorCreditor (Code,Name) VALUES ('01001002','Jane Roe'); INSERT INTO OA_DebitorCreditorPhones (OA_DebitorCreditorID,Phone) SELECT OA_DebitorCreditorID,'555' FROM OA_DebitorCreditor WHERE Code IN ('01001001','01001002') ORDER BY Code DESC; UPDATE OA_Employee SET OA_DebitorCreditorPhonesID=(SELECT MAX(OA_DebitorCreditorPhonesID) FROM OA_DebitorCreditorPhones)");
                // The employee is reread after the raw SQL so that the phone link set there is
                // loaded.
                Assert.True(emp.Get(emp.ID, db), Errors(db));
                // LegalName comes from the party found through identity number 01001001.
                Assert.Equal("John Smith:Sales:Manager", emp.LegalName + ":" + emp.Department + ":" + emp.PositionTitle);
                // Saving the employee created 12 accrued rows for 2026. Their AA values total 21,
                // the January working days.
                Assert.Equal("12:21.0", demo.Scalar("SELECT COUNT(*) || ':' || SUM(COALESCE(AA,0)) FROM OA_SalaryAccrueds WHERE Year=2026 AND OA_EmployeeID=" + emp.ID));
                emp.Comment = "hired";
                Assert.True(emp.Update(), Errors(db));
                // The SQL above inserts Jane Roe's phone first and John Smith's last, and links
                // the employee to the larger ID, which is John's. After the save, the link still
                // leads to code 01001001, not to the other row with the same number.
                Assert.Equal("hired:01001001", demo.Scalar("SELECT E.Comment || ':' || D.Code FROM OA_Employee E JOIN OA_DebitorCreditorPhones P USING (OA_DebitorCreditorPhonesID) JOIN OA_DebitorCreditor D ON D.OA_DebitorCreditorID=P.OA_DebitorCreditorID WHERE E.OA_EmployeeID=" + emp.ID));
                Assert.Single(emp.GetDataTable(db, 0, "[OA_EmployeeID]=" + emp.ID).Rows);
                Employee twin = new Employee();
                // Duplicate loads a copy of the employee; the Update below stores it as a new row
                // with its own ID.
                Assert.True(twin.Duplicate(db, emp.ID), Errors(db));
                Assert.True(twin.Update(), Errors(db));
                // The copy keeps the Manager title and gets its own 12 accrued rows.
                Assert.Equal("Manager:12", demo.Scalar("SELECT P.Name || ':' || (SELECT COUNT(*) FROM OA_SalaryAccrueds A WHERE A.OA_EmployeeID=E.OA_EmployeeID) FROM OA_Employee E JOIN OA_EmployeePositionTitle P USING (OA_EmployeePositionTitleID) WHERE E.OA_EmployeeID=" + twin.ID));
                Assert.True(twin.Delete(twin.ID, db), Errors(db));
                // A repeatable amount is not carried into a month whose salary is already archived.
                demo.Scalar("INSERT INTO OA_SalaryAccruedFields (Name,Declaration,RepeatableField) VALUES ('J','Bonus',1)");
                // Months 1 and 2 get J values of 10 and 20; month 2 is then archived by the result
                // row inserted next.
                demo.Scalar("UPDATE OA_SalaryAccrueds SET J=Month*10 WHERE Month<3 AND OA_EmployeeID=" + emp.ID);
                demo.Scalar("INSERT INTO OA_SalaryResults (OA_EmployeeID,Year,Month,OA_MacrosID,ReportNumber) VALUES (" + emp.ID + ",2026,2,0,'1')");
                // Reloading and saving the employee is what would carry a repeatable field
                // forward.
                Assert.True(emp.Get(emp.ID, db), Errors(db));
                Assert.True(emp.Update(), Errors(db));
                // Only months 1 and 2 hold a J, each with its own value. February's 20 is not
                // overwritten by January's 10, and no later month gets a value.
                Assert.Equal("10.0,20.0", demo.Scalar("SELECT group_concat(J) FROM (SELECT J FROM OA_SalaryAccrueds WHERE J IS NOT NULL AND OA_EmployeeID=" + emp.ID + " ORDER BY Month)"));
                // The result row and the J field definition are removed so that later salary steps
                // start without them. The J column itself stays and is used below.
                demo.Scalar("DELETE FROM OA_SalaryResults; DELETE FROM OA_SalaryAccruedFields");

                Salary salary = new Salary();
                // Reads the current salary period: year 2026, month 1, 21 working days.
                Assert.True(salary.GetSalaryCalculateProperties(db), Errors(db));
                Assert.Equal("2026-1:21", salary.Year + "-" + salary.Month + ":" + salary.MonthWorkDays);
                salary.Month = 2;
                salary.MonthWorkDays = 20;
                // Moving the period to February with 20 days writes AA = 20 into the employee's
                // February row.
                Assert.True(salary.SetSalaryPeriod(), Errors(db));
                Assert.Equal(20.0, Convert.ToDouble(demo.Scalar("SELECT AA FROM OA_SalaryAccrueds WHERE Month=2 AND OA_EmployeeID=" + emp.ID)));
                Assert.Single(salary.GetDatatableEmployeeList(db, 0, "[OA_EmployeeID]=" + emp.ID).Rows);
                // Rows are ordered by month, so Rows[1] is February, the row the SQL check reads
                // back.
                DataTable months = salary.GetDataTableEmployeeYearAccrueds(db, emp.ID);
                months.Rows[1]["J"] = 18;
                // The salary object saves the table it handed out; no handle or table is passed.
                Assert.True(salary.UpdateEmployeeYearAccrueds(), Errors(db));
                Assert.Equal(18.0, Convert.ToDouble(demo.Scalar("SELECT J FROM OA_SalaryAccrueds WHERE Month=2 AND OA_EmployeeID=" + emp.ID)));
                // The arguments are the employee, year, month, 0 and report number "1". The same
                // values find the saved result in the report queries below.
                Assert.True(salary.GetEmployeeMonthAccruedsAndResults(db, emp.ID, 2026, 2, 0, "1"), Errors(db));
                Assert.True(salary.UpdateEmployeeMonthAccruedsAndResults(), Errors(db));
                Assert.Single(salary.GetDataTableReportResult(db, 2026, 2, 0, "1").Select("OA_EmployeeID=" + emp.ID));
                Assert.Single(salary.GetDataTableReportNumbers(db).Select("Year=2026 AND Month=2 AND ReportNumber='1'"));
                // DeleteResult takes the result's own ID, read straight from the table.
                Assert.True(salary.DeleteResult(Convert.ToInt32(demo.Scalar("SELECT OA_SalaryResultsID FROM OA_SalaryResults WHERE OA_EmployeeID=" + emp.ID))));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_SalaryResults WHERE OA_EmployeeID=" + emp.ID)));

                SalaryAccounts sa = new SalaryAccounts();
                Assert.True(sa.AddNew(db), Errors(db));
                sa.Name = "Salary payable";
                // The ledger account is looked up by its number, 3110.
                sa.OA_AccountsID = Convert.ToInt32(demo.Scalar("SELECT OA_AccountsID FROM OA_Accounts WHERE Account='3110'"));
                Assert.True(sa.Update(), Errors(db));
                Assert.True(sa.Get(sa.ID, db), Errors(db));
                sa.Description = "net pay";
                Assert.True(sa.Update(), Errors(db));
                Assert.Equal("net pay:3110", demo.Scalar("SELECT Description || ':' || Account FROM OA_SalaryAccounts S JOIN OA_Accounts A ON A.OA_AccountsID=S.OA_AccountsID WHERE S.Name='Salary payable'"));
                Assert.Single(sa.GetDataTable(db).Select("Name='Salary payable'"));
                // Prepares a department mapping under this salary account; the department and
                // account set next are saved by UpdateDepartmentAccounts.
                Assert.True(sa.AddNewDepartmentAccounts(db, sa.ID), Errors(db));
                sa.OA_EmployeeDepartmentID = staff.ID;
                sa.OA_AccountsID = Convert.ToInt32(demo.Scalar("SELECT OA_AccountsID FROM OA_Accounts WHERE Account='1210'"));
                Assert.True(sa.UpdateDepartmentAccounts(), Errors(db));
                Assert.Single(sa.GetDataTableSalaryDepartmentAccounts(db, sa.ID).Rows);
                // After the mapping is added, the salary side lists "Salary payable" twice.
                Assert.Equal(2, salary.GetDataTableSalaryAccounts(db).Select("Name='Salary payable'").Length);
                // The mapping ID is the one the object holds after UpdateDepartmentAccounts.
                Assert.True(sa.DeleteDepartmentAccounts(sa.OA_SalaryDepartmentAccountsID, db), Errors(db));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_SalaryDepartmentAccounts WHERE OA_SalaryAccountsID=" + sa.ID)));
                Assert.True(sa.Delete(sa.ID, db), Errors(db));

                SalaryAccruedFields accrued = new SalaryAccruedFields();
                Assert.True(accrued.AddNew(db), Errors(db));
                accrued.Name = "K";
                accrued.Declaration = "Bonus";
                Assert.True(accrued.Update(), Errors(db));
                Assert.True(accrued.Get("K", db), Errors(db));
                accrued.RepeatableField = true;
                Assert.True(accrued.Update(), Errors(db));
                // The flag set to true is stored as 1.
                Assert.Equal(1L, Convert.ToInt64(demo.Scalar("SELECT RepeatableField FROM OA_SalaryAccruedFields WHERE Name='K'")));
                Assert.Single(accrued.GetDataTable(db, 0, "[Name]='K'").Rows);
                // A field's column is added to the accrued table and its view (as the program does
                // through Tools); deleting the field drops both.
                Assert.True(new Tools().DBTableAddField(db, "OA_SalaryAccrueds", "K", "float", ""), Errors(db));
                demo.Scalar("INSERT INTO OA_ViewFields (OA_ViewsID,SequenceNumber,Field,Description) SELECT OA_ViewsID,7,'K','K' FROM OA_Views WHERE ViewName='ViewOA_SalaryAccrueds'");
                // Deleting by name removes the definition row, the K column and its view field.
                Assert.True(accrued.Delete("K", db), Errors(db));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM pragma_table_info('OA_SalaryAccrueds') WHERE name='K'")));
                // The view is rebuilt from the remaining columns: J is still listed and K is gone.
                Assert.Equal("SELECT [OA_SalaryAccruedsID],[OA_EmployeeID],[Year],[Month],[AA],[J]\nFROM [OA_SalaryAccrueds]", demo.Scalar("SELECT ViewDeclaration FROM OA_Views WHERE ViewName='ViewOA_SalaryAccrueds'"));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_SalaryAccruedFields WHERE Name='K'")));

                SalaryResultFields result = new SalaryResultFields();
                Assert.True(result.AddNew(db), Errors(db));
                result.Name = "NET";
                result.Declaration = "Net pay";
                Assert.True(result.Update(), Errors(db));
                Assert.True(result.Get("NET", db), Errors(db));
                result.PrintSequenceNumber = 3;
                Assert.True(result.Update(), Errors(db));
                // The print position is read back from the table to prove the second Update stored
                // it.
                Assert.Equal(3L, Convert.ToInt64(demo.Scalar("SELECT PrintSequenceNumber FROM OA_SalaryResultFields WHERE Name='NET'")));
                Assert.Single(result.GetDataTable(db, 0, "[Name]='NET'").Rows);
                Assert.True(new Tools().DBTableAddField(db, "OA_SalaryResults", "NET", "float", ""), Errors(db));
                demo.Scalar("INSERT INTO OA_ViewFields (OA_ViewsID,SequenceNumber,Field,Description) SELECT OA_ViewsID,7,'NET','NET' FROM OA_Views WHERE ViewName='ViewOA_SalaryResults'");
                // Payroll formulas sum and average a result over the months before the one calculated.
                demo.Scalar("INSERT INTO OA_SalaryResults (OA_EmployeeID,Year,Month,OA_MacrosID,ReportNumber,NET) VALUES (" + emp.ID + ",2025,12,0,'1',50),(" + emp.ID + ",2026,1,0,'1',100),(" + emp.ID + ",2026,2,0,'1',200)");
                // Loads March 2026 for the employee. The NET rows inserted above are December 2025
                // (50), January (100) and February (200).
                Assert.True(salary.GetEmployeeMonthAccruedsAndResults(db, emp.ID, 2026, 3, 0, "1"), Errors(db));
                // SUM without a count adds this year's earlier months: 100 + 200 = 300. With 3 it
                // takes the three months before March across the year end: 50 + 100 + 200 = 350.
                // AVARAGE gives 300 / 2 = 150.
                Assert.Equal("300:350:150", salary.SUM(db, "NET") + ":" + salary.SUM(db, "NET", 3) + ":" + salary.AVARAGE(db, "NET"));
                Assert.True(result.Delete("NET", db), Errors(db));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM pragma_table_info('OA_SalaryResults') WHERE name='NET'")));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_SalaryResultFields WHERE Name='NET'")));

                // Deleting the employee also removes all its accrued rows.
                Assert.True(emp.Delete(emp.ID, db), Errors(db));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_SalaryAccrueds WHERE OA_EmployeeID=" + emp.ID)));
                // Deleting the staff department also removes its position titles.
                Assert.True(staff.Delete(staff.ID, db), Errors(db));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_EmployeePositionTitle WHERE OA_EmployeeDepartmentID=" + staff.ID)));
            }
        }

        /// <summary>
        /// Posts a two-line journal entry. The first row AddNew provides gets the debit account; a
        /// second row gets the credit account and the amount. The save must succeed.
        /// </summary>
        static void Post(DataBase db, DateTime date, string debit, string credit, double amount)
        {
            Transaction t = new Transaction();
            t.AddNew(db, true);
            t.TransactionDate = date;
            t.EntriesListView.Rows[0]["Account"] = debit;
            t.EntriesListView.Rows.Add(t.EntriesListView.NewRow());
            t.EntriesListView.Rows[1]["Account"] = credit;
            t.EntriesListView.Rows[1]["Credit amount"] = amount;
            Assert.True(t.Update(true, true), Errors(db));
        }

        /// <summary>
        /// Checks the depreciation formulas, a fixed asset from save to deletion with its ledger
        /// accounts and statements, and a vehicle's add, edit, list and delete.
        /// </summary>
        [Fact]
        public void FixedAssetsFormulasAndVehicles()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                FixedAssetsFormula formula = new FixedAssetsFormula();
                // The demo database holds six formulas.
                Assert.Equal(6, formula.GetDataTable(db).Rows.Count);
                // The linear method's enum value is the formula ID; the SQL below reads it as row
                // 2.
                Assert.True(formula.Get((int)DepreciationAccrueMethodENUM.Linear, db), Errors(db));
                Assert.Equal("(A-R)/J*C", formula.EFormula);
                // Appending *1 changes the text but not the value, so only the stored column E
                // shows the edit.
                formula.EFormula = "(A-R)/J*C*1";
                Assert.True(formula.Update(), Errors(db));
                Assert.Equal("(A-R)/J*C*1", demo.Scalar("SELECT E FROM OA_FixedAssetsFormula WHERE OA_FixedAssetsFormulaID=2"));

                FixedAssets asset = new FixedAssets();
                Assert.True(asset.AddNew(db), Errors(db));
                asset.Name = "Truck";
                asset.InventoryNumber = "INV-1";
                asset.DepreciationAccrueMethod = DepreciationAccrueMethodENUM.Linear;
                asset.BalanceCost = 12000;
                asset.ServiceLife = 60;
                asset.ChargingMonthsQuantity = 1;
                asset.DepreciationCost = 12000;
                // Cost centre 1 is the root, read back below as "Main warehouse".
                asset.OA_CostCentreID = 1;
                Assert.True(asset.Update(), Errors(db));
                // The responsible person is linked by SQL. last_insert_rowid() is the new party's
                // ID, and fixed assets live in OA_Items.
                demo.Scalar("INSERT INTO OA_DebitorCreditor (Code,Name) VALUES ('01001001','John Smith'); UPDATE OA_Items SET OA_DebitorCreditorID=last_insert_rowid() WHERE InventoryNumber='INV-1'");
                Assert.True(asset.GetByInventoryNumber("INV-1", db), Errors(db));
                // The asset's code reads back as its own ID.
                Assert.Equal("Truck:" + asset.ID + ":Main warehouse", asset.Name + ":" + asset.Code + ":" + asset.CostCentre);
                Assert.Equal("John Smith:01001001", asset.ResponsiblePerson + ":" + asset.ResponsiblePersonIdentityNumber);
                // 200 matches 12000 / 60 * 1 from the balance cost, service life and charging
                // months set above.
                Assert.Equal("200:12000", asset.Calculate_E() + ":" + asset.Calculate_S());
                FixedAssets copy = new FixedAssets();
                Assert.True(copy.Duplicate(db, asset.ID), Errors(db));
                // The copy gets a new code and inventory number; a repeated inventory number is
                // refused, as a later test shows.
                copy.Code = "2";
                copy.InventoryNumber = "INV-2";
                Assert.True(copy.Update(), Errors(db));
                Assert.Equal("Truck:12000.0", demo.Scalar("SELECT Name || ':' || BalanceCost FROM OA_Items WHERE InventoryNumber='INV-2'"));
                asset.Comment = "blue";
                Assert.True(asset.Update(), Errors(db));
                // "blue:1:2" is the comment, item type 1 for a fixed asset, and method 2, the
                // linear one.
                Assert.Equal("blue:1:2", demo.Scalar("SELECT Comment || ':' || ItemType || ':' || DepreciationAccrueMethod FROM OA_Items WHERE InventoryNumber='INV-1'"));
                Assert.Single(asset.GetDataTable(db, 0, "[Inventory number]='INV-1'").Rows);

                // With its parent accounts the asset gets its own value and wear accounts, and the
                // statements merge both: 12000 bought in January, 200 of wear in February.
                asset.BalanceCostParentAccount = "1610";
                // With both parent accounts set, the Update creates "1610 1" and "3110 1" and ties
                // them to the asset.
                asset.WearAccrueParentAccount = "3110";
                Assert.True(asset.Update(), Errors(db));
                Assert.Equal("1610 1,3110 1", demo.Scalar("SELECT group_concat(Account) FROM (SELECT Account FROM OA_Accounts WHERE OA_ItemsID=" + asset.ID + " ORDER BY Account)"));
                // The purchase debits the asset's value account; the February posting credits its
                // wear account.
                Post(db, new DateTime(2026, 1, 15), "1610 1", "1110", 12000);
                Post(db, new DateTime(2026, 2, 15), "1110", "3110 1", 200);
                DPCC dpcc = new DPCC();
                dpcc.ClearStruc();
                // The range starts in February, after the January purchase.
                dpcc.DiapazonStartDate = new DateTime(2026, 2, 1);
                dpcc.DiapazonEndDate = new DateTime(2026, 12, 31);
                foreach (DataTable statement in new[] { new FixedAssetsStatement().GetDataTable(db, dpcc, asset.ID), new FixedAssetsStatementDetailed().GetDataTable(db, dpcc, asset.ID) })
                {
                    DataRow final = statement.Rows[statement.Rows.Count - 1];
                    // Both statements have 3 rows. The last one, "Final", shows the 200 of wear as
                    // credit and a debit balance of 12000 - 200 = 11800.
                    Assert.Equal("3:Final:200:11800", statement.Rows.Count + ":" + final["Correspondent account"] + ":" + final["Credit amount"] + ":" + final["Debit balance"]);
                }
                Assert.True(asset.Delete(asset.ID, db), Errors(db));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_Items WHERE InventoryNumber='INV-1'")));

                Vehicles car = new Vehicles();
                Assert.True(car.AddNew(db), Errors(db));
                car.Number = "AA-001-AA";
                car.Mark = "Volvo";
                Assert.True(car.Update(), Errors(db));
                Assert.True(car.Get("AA-001-AA", db), Errors(db));
                car.Trailer = "TR-01";
                Assert.True(car.Update(), Errors(db));
                Assert.Equal("Volvo:TR-01", demo.Scalar("SELECT Mark || ':' || Trailer FROM OA_Vehicles"));
                Assert.Single(car.GetDataTable(db, 0, "[Number]='AA-001-AA'").Rows);
                // Deleting by ID must leave no vehicle with that number.
                Assert.True(car.Delete(car.ID, db), Errors(db));
                Assert.Equal(0L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_Vehicles WHERE Number='AA-001-AA'")));
            }
        }

        /// <summary>
        /// Checks that department, employee, worked-day and default salary account rules refuse bad
        /// input and leave the tables unchanged.
        /// </summary>
        [Fact]
        public void StaffAndPayrollRulesRefuse()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                Departments dep = new Departments();
                // Parent 0 would make a second top-level department; the save is refused with code
                // 51178.
                Assert.True(dep.AddNew(0, db), Errors(db));
                dep.DepartmentName = "Second root";
                Assert.False(dep.Update());
                Assert.Equal("51178", LastError(db));
                // The same object is reused for a valid child under the root.
                Assert.True(dep.AddNew(1, db), Errors(db));
                dep.DepartmentName = "Child";
                Assert.True(dep.Update(), Errors(db));
                // The root has a child now, so deleting it is refused with code 51015.
                Assert.False(new Departments().Delete(1, db));
                Assert.Equal("51015", LastError(db));
                // Only Child was saved; the refused Second root never reached the table.
                Assert.Equal("Child", demo.Scalar("SELECT group_concat(Name) FROM OA_Departments WHERE ParentID=1 AND Name IN ('Child','Second root')"));

                // A position title belongs to its department: an employee of another one can't hold it.
                EmployeeDepartment staff = new EmployeeDepartment();
                // Each pass reuses the object through AddNew, so both departments get their own
                // Manager title.
                foreach (string name in new[] { "Sales", "Stock" })
                {
                    Assert.True(staff.AddNew(0, db), Errors(db));
                    staff.Name = name;
                    DataTable titles = staff.GetDataTableEmployeePositionTitle();
                    titles.Rows.Add(titles.NewRow());
                    titles.Rows[0]["Name"] = "Manager";
                    Assert.True(staff.Update(), Errors(db));
                }
                Employee emp = new Employee();
                Assert.True(emp.AddNew(db), Errors(db));
                emp.Department = "Stock";
                // The ID picked is Sales' Manager title while the department is Stock, so the save
                // fails with code 51225.
                emp.OA_EmployeePositionTitleID = Convert.ToInt32(demo.Scalar("SELECT OA_EmployeePositionTitleID FROM OA_EmployeePositionTitle P JOIN OA_EmployeeDepartment D USING (OA_EmployeeDepartmentID) WHERE D.Name='Sales'"));
                Assert.False(emp.Update());
                Assert.Equal("51225", LastError(db));
                // Set by name, the title is resolved within Stock, as the last check here
                // confirms.
                emp.PositionTitle = "Manager";
                DebitorCreditor person = new DebitorCreditor();
                person.AddNew(db);
                person.Code = "01001001";
                person.Name = "John Smith";
                Assert.True(person.Update(), Errors(db));
                emp.IdentityNumber = "01001001";
                Assert.True(emp.Update(), Errors(db));
                Assert.Equal("Stock", demo.Scalar("SELECT D.Name FROM OA_Employee E JOIN OA_EmployeePositionTitle P USING (OA_EmployeePositionTitleID) JOIN OA_EmployeeDepartment D ON D.OA_EmployeeDepartmentID=P.OA_EmployeeDepartmentID"));

                // Worked days (J) can't exceed the month's working days (AA, 21 in January).
                Salary salary = new Salary();
                DataTable months = salary.GetDataTableEmployeeYearAccrueds(db, emp.ID);
                // The rule fires as soon as the cell changes: the code is set and the cell goes
                // back to DBNull, with no Update needed.
                months.Rows[0]["J"] = 25;
                Assert.Equal("51204", LastError(db));
                Assert.Equal(DBNull.Value, months.Rows[0]["J"]);
                // Raw SQL bypasses that check so that the period-wide check has an offender to
                // find.
                demo.Scalar("UPDATE OA_SalaryAccrueds SET J=25 WHERE Month=1");
                Assert.True(salary.GetSalaryPeriod(db), Errors(db));
                DataTable over = new DataTable();
                // The check fills the given table with employees whose worked days exceed AA and
                // returns false when it finds any.
                Assert.False(salary.CheckAALessThanJEmployees(over));
                Assert.Equal("John Smith:25", over.Rows[0]["Name"] + ":" + over.Rows[0]["J"]);

                // A default salary account keeps its name and can't be deleted.
                SalaryAccounts account = new SalaryAccounts();
                Assert.True(account.AddNew(db), Errors(db));
                account.Name = "Salary payable";
                Assert.True(account.Update(), Errors(db));
                // The default flag is set by SQL, and Get reloads the account with it.
                demo.Scalar("UPDATE OA_SalaryAccounts SET IsDefault=1 WHERE OA_SalaryAccountsID=" + account.ID);
                Assert.True(account.Get(account.ID, db), Errors(db));
                account.Name = "Renamed";
                Assert.False(account.Update());
                Assert.Equal("51239", LastError(db));
                // Deleting the default account is refused with the same code as renaming it, and
                // the name stays as saved.
                Assert.False(account.Delete(account.ID, db));
                Assert.Equal("51239", LastError(db));
                Assert.Equal("Salary payable", demo.Scalar("SELECT Name FROM OA_SalaryAccounts WHERE OA_SalaryAccountsID=" + account.ID));
            }
        }

        /// <summary>
        /// Checks that a repeated inventory number and the item limit both refuse a fixed asset.
        /// </summary>
        [Fact]
        public void FixedAssetInventoryNumberAndItemLimitRefuse()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                FixedAssets asset = new FixedAssets();
                Assert.True(asset.AddNew(db), Errors(db));
                asset.Name = "Truck";
                asset.InventoryNumber = "INV-1";
                Assert.True(asset.Update(), Errors(db));
                // AddNew on the same object starts a second asset; the repeated inventory number
                // is refused with code 51230.
                Assert.True(asset.AddNew(db), Errors(db));
                asset.Name = "Second truck";
                asset.InventoryNumber = "INV-1";
                Assert.False(asset.Update());
                Assert.Equal("51230", LastError(db));

                // The evaluation copy holds at most 30 items, fixed assets included.
                demo.Scalar("WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i+1 FROM n WHERE i<30) INSERT INTO OA_Items (Code,Name,ItemType) SELECT 'X' || i,'Item',0 FROM n WHERE i <= 30 - (SELECT COUNT(*) FROM OA_Items)");
                // The refused asset is still unsaved, so retrying with a fresh number now runs
                // into the limit instead, code 51205.
                asset.InventoryNumber = "INV-2";
                Assert.False(asset.Update());
                Assert.Equal("51205", LastError(db));
                Assert.Equal(30L, Convert.ToInt64(demo.Scalar("SELECT COUNT(*) FROM OA_Items")));
            }
        }

        /// <summary>
        /// Checks that a repeated cost centre name, a cycle in the parent chain and deleting a
        /// parent are refused, and that the parents stay as they were.
        /// </summary>
        [Fact]
        public void CostCentreNameParentAndChildrenRulesRefuse()
        {
            using (var demo = new DemoDatabase())
            {
                DataBase db = Connect();
                CostCentre centre = new CostCentre();
                Assert.True(centre.AddNew(1, db), Errors(db));
                // The root already has this name, so the save is refused with code 51130.
                centre.CostCentreName = "Main warehouse";
                Assert.False(centre.Update());
                Assert.Equal("51130", LastError(db));
                centre.CostCentreName = "Shop";
                Assert.True(centre.Update(), Errors(db));
                int shop = centre.ID;
                Assert.True(centre.Get(1, db), Errors(db));
                // Making the root a child of its own child would form a loop; the save is refused
                // with code 51006.
                centre.CostCentreParentID = shop;
                Assert.False(centre.Update());
                Assert.Equal("51006", LastError(db));
                Assert.False(centre.Delete(1, db));
                Assert.Equal("51015", LastError(db));
                // "0:1" shows the root still at the top and the shop still under the root.
                Assert.Equal("0:1", demo.Scalar("SELECT group_concat(ParentID, ':') FROM (SELECT ParentID FROM OA_CostCentre WHERE OA_CostCentreID IN (1," + shop + ") ORDER BY OA_CostCentreID)"));
            }
        }
    }
}

/*
 * Shows a window with two buttons. Each click connects to a database through the single shared
 * DataBase field, builds an accounting record with the business-object classes, saves it, and
 * shows either the new record's ID or the first row of the database's error table.
 * ConnectToDatabase must succeed before any object is created, because every AddNew, Get and
 * Update call is handed the same MyDataBase instance. When saving fails, the handler shows the
 * error and then closes the database.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

// Add OABusinessObject reference

namespace UsingOABusinessObject
{
    public partial class Form1 : Form
    {
        //Set database
        OA_BusinessObject.DataBase MyDataBase = new OA_BusinessObject.DataBase();

        /// <summary>
        /// InitializeComponent wires button1 and button2 to the two click handlers below.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
        }

        #region Event handlers

        /// <summary>
        /// Builds a two-row cash transaction. The existing first entry row gets a debit account, an
        /// appended row gets a credit account with amount 50, and Update saves the whole
        /// transaction.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            //Connect to database
            bool boolIsOK = ConnectToDatabase();
            // ConnectToDatabase has already shown the error, so the handler only needs to stop
            // here.
            if (!boolIsOK) return;

            //Open new cash transaction
            OA_BusinessObject.Transaction MyTransaction = new OA_BusinessObject.Transaction();
            // The next steps write to Rows[0] directly, so the entries view must hold at least one
            // row once AddNew returns.
            MyTransaction.AddNew(MyDataBase, true);

            //Set transaction properties
            MyTransaction.TransactionDate = DateTime.Now;

            //Update debit account in first row of EntriesListView
            MyTransaction.EntriesListView.Rows[0]["Account"] = "1110";

            //Add a new row
            DataRow NewRow = MyTransaction.EntriesListView.NewRow();

            //Add new row to EntriesListView
            MyTransaction.EntriesListView.Rows.Add(NewRow);

            //Update new row
            MyTransaction.EntriesListView.Rows[1]["Account"] = "1210";
            // Index 1 is the row appended just above only when exactly one row existed before; a
            // second preset row would be overwritten instead.
            MyTransaction.EntriesListView.Rows[1]["Credit amount"] = 50;

            //Update transaction
            boolIsOK = MyTransaction.Update(true, true);

            // On success the database is left open in the shared field. On failure, row 0 of
            // ErrorDataTable is read before CloseDatabase runs.
            if (boolIsOK)
            {
                //Successfull transaction
                System.Windows.Forms.MessageBox.Show("OK. OA_TransactionsID=" + MyTransaction.ID.ToString() + "\n\n To see result, please:\n" +
                    "1. lounch DORVOTRO Accouting 7.0 Demo\n" +
                    "2. Login Default database\n" +
                    "3. Open menu Tasks-Accounting-Entries\n" +
                    "4. On top of the form set current date priod.");
            }
            else
            {
                //Unsuccessfull transaction
                System.Windows.Forms.MessageBox.Show(
                    MyDataBase.ErrorDataTable.Rows[0]["ErrorNumber"].ToString() + "\n" +
                    MyDataBase.ErrorDataTable.Rows[0]["Description"].ToString() + "\n" +
                    MyDataBase.ErrorDataTable.Rows[0]["Comment"].ToString());

                //close database
                MyDataBase.CloseDatabase();
            }
        }

        /// <summary>
        /// Makes sure a debtor/creditor and two items exist, looking each one up by code and
        /// creating it when the lookup returns false. It then fills a new operation with that
        /// seller and two item rows, generates its entries, and saves it.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            //Connect to database
            bool boolIsOK = ConnectToDatabase();
            if (!boolIsOK) return;

            //Create new objects
            OA_BusinessObject.AcceptOperation MyManagerialOperation = new OA_BusinessObject.AcceptOperation();
            OA_BusinessObject.DebitorCreditor MyDebitorCreditor = new OA_BusinessObject.DebitorCreditor();
            OA_BusinessObject.Item MyItem = new OA_BusinessObject.Item();

            //Set debitor/creditor and item properties

            //Get debitor creditor
            int MyDebitorCreditorID;
            // When this lookup fails, the record is created with the same code, so the SellerCode
            // set below finds it in either case.
            boolIsOK = MyDebitorCreditor.Get("206033754", MyDataBase);
            if (!boolIsOK)
            {
                MyDebitorCreditor.AddNew(MyDataBase);
                MyDebitorCreditor.Code = "206033754";
                MyDebitorCreditor.Name = "New organization";
                MyDebitorCreditor.Update();
                MyDebitorCreditorID = MyDebitorCreditor.ID;
            }

            //Get first item
            int MyFirstItemID;
            // One Item object serves both items. After each GetByCode or AddNew it holds whichever
            // item was loaded last.
            boolIsOK = MyItem.GetByCode("00001", MyDataBase);
            if (!boolIsOK)
            {
                MyItem.AddNew(MyDataBase);
                MyItem.Code = "00001";
                MyItem.Name = "New item";
                MyItem.RegisterParentAccount = "1610";
                MyItem.Update();
                MyFirstItemID = MyItem.ID;
            }

            //Get second item
            int MySecondItemID = 0;
            // Here the object holds the second item, so both branches read its ID from MyItem.
            boolIsOK = MyItem.GetByCode("00002", MyDataBase);
            if (!boolIsOK)
            {
                MyItem.AddNew(MyDataBase);
                MyItem.Code = "00002";
                MyItem.Name = "Second item";
                MyItem.RegisterParentAccount = "1610";
                MyItem.Update();
                MySecondItemID = MyItem.ID;
            }
            else MySecondItemID = MyItem.ID;
            
            //Add and set properties for a new managerial operation
            MyManagerialOperation.AddNew(MyDataBase);

            // This matches the code looked up or created above, which links the operation to that
            // debtor/creditor.
            MyManagerialOperation.SellerCode = "206033754";
            MyManagerialOperation.DocumentDate = DateTime.Now;

            //Get items list and add rows
            System.Data.DataTable MyItemsList = MyManagerialOperation.GetDataTableItems();

            //Adding of new rows is sloved by two methods.
            //First method add new row, set column values and add another new row etc.
            MyItemsList.Rows.Add();
            // Rows.Count-1 always addresses the row that Rows.Add() just appended. This first row
            // names its item by Code and sets only Quantity.
            MyItemsList.Rows[MyItemsList.Rows.Count-1]["Code"] = "00001";
            MyItemsList.Rows[MyItemsList.Rows.Count-1]["Quantity"] = 10;
            
            MyItemsList.Rows.Add();
            // The second row names its item by ID instead, and gives quantity 10, price 2 and VAT
            // rate 18.
            MyItemsList.Rows[MyItemsList.Rows.Count - 1]["OA_ItemsID"] = MySecondItemID;
            MyItemsList.Rows[MyItemsList.Rows.Count - 1]["Quantity"] = 10;
            MyItemsList.Rows[MyItemsList.Rows.Count - 1]["Price"] = 2;
            MyItemsList.Rows[MyItemsList.Rows.Count - 1]["VATRate"] = 18;

            //Create entries but not update managerial operation
            boolIsOK = MyManagerialOperation.CreateTransactionEntries();

            // Entries must be created successfully before Update runs. A failure at either step
            // falls through to the shared error display below.
            if (boolIsOK)
            {
                //Update managerial operation
                boolIsOK = MyManagerialOperation.Update();

                if (boolIsOK)
                {
                    //Successfull transaction
                    System.Windows.Forms.MessageBox.Show("OK. OA_TransactionsID=" + MyManagerialOperation.ID.ToString() + "\n\n To see result, please:\n" +
                        "1. lounch DORVOTRO Accouting 7.0 Demo\n" +
                        "2. Login Default database\n" +
                        "3. Open menu Tasks-Managerial accounting-Accept operation.");
                    // Returning here skips the error message and the CloseDatabase call.
                    return;
                }
            }

            //Unsuccessfull transaction
            System.Windows.Forms.MessageBox.Show(
                    MyDataBase.ErrorDataTable.Rows[0]["ErrorNumber"].ToString() + "\n" +
                    MyDataBase.ErrorDataTable.Rows[0]["Description"].ToString() + "\n" +
                    MyDataBase.ErrorDataTable.Rows[0]["Comment"].ToString());

            //close database
            MyDataBase.CloseDatabase();
        }
        #endregion

        /// <summary>
        /// Opens a fixed local database file as user "sa". On failure it shows the first error row
        /// and returns false, so the calling handler stops before creating any objects.
        /// </summary>
        bool ConnectToDatabase()
        {
            String DataBasePath = @"c:\DORVOTRO Accounting 7.0 demo\Data\Default.sdf";
            String User = "sa";
            String Password = "";
            if (!MyDataBase.DatabaseConnection(DataBasePath, User, Password, false, true, 0x0FFB,0,
                false, false, ""))
            {
                // The error number, description and comment are shown on three lines, all taken
                // from row 0.
                MessageBox.Show(MyDataBase.ErrorDataTable.Rows[0]["ErrorNumber"].ToString() + "\n" +
                        MyDataBase.ErrorDataTable.Rows[0]["Description"].ToString() + "\n" +
                        MyDataBase.ErrorDataTable.Rows[0]["Comment"].ToString());
                return false;
            }
            return true;
        }
    }
}

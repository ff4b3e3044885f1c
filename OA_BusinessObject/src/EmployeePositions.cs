/*
 * Lists records of the ViewOA_EmployeePositions view for the OA_EmployeePositionTitle table
 * through the DORVOTRO_Tools helper and a caller-supplied DataBase. ListFillData stores the
 * database and builds a one-entry query struct. ListRefresh adds the sort order and the
 * permission-based WHERE text and reads into the caller's table, falling back to an empty read
 * when the read fails. ListSynchronizeOneRecord refreshes one row of that list after a change.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Runtime.InteropServices;
using GalmeBex;
using System.Reflection;


namespace OA_BusinessObject
{
    /// <summary>
    /// Exposed to COM callers. List state is kept on the instance between ListFillData and
    /// ListRefresh.
    /// </summary>
    [ComVisible(true)]
    public class EmployeePositions
    {
        /// <summary>
        /// Runs every read. Its error fields are read right after a failed call.
        /// </summary>
        private DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();
        /// <summary>
        /// Set only by ListFillData. ListRefresh and ListSynchronizeOneRecord dereference it, so
        /// ListFillData must be called first.
        /// </summary>
        private DataBase ActiveDatabase;
        public ActionTypeENUM UpdateAction;
        private DataTable DataTable_ = new DataTable();
        private DataTable ParentDataTable_ = new DataTable();
        private DataTable DataTableForCheckProps = new DataTable();

        /// <summary>
        /// Lists read the view, while the readability check also names the table.
        /// </summary>
        public string ViewName = "ViewOA_EmployeePositions";
        public string TableName = "OA_EmployeePositionTitle";
        public string IDFieldName = "OA_EmployeePositionTitleID";

        public DataTable EmployeePositionTitleView = new DataTable();
        public DataTable EmployeePositionTitleDataTable = new DataTable();

        public DataSet ListDataSet;

        /// <summary>
        /// Wraps ListFillData and discards its bool result, so a failed read shows only in the
        /// DataBase error log.
        /// </summary>
        public DataTable GetDataTable(DataBase pActiveDataBase, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            DataTable ReturnDataTable = new DataTable();
            ListFillData(pActiveDataBase, ref ReturnDataTable, SELECT_TOP_RecordsCount, Filter_String, SORT_String);
            return ReturnDataTable;
        }

        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabaseForList;
        private DataTable[] WorkingDataTableForList;
        /// <summary>
        /// Passed by reference to the read helper, so the same adapter fields are reused on later
        /// refreshes.
        /// </summary>
        private System.Data.SqlClient.SqlDataAdapter DBSqlDataAdapter;
        private System.Data.SqlServerCe.SqlCeDataAdapter DBCeSqlCeDataAdapter;

        /// <summary>
        /// List part --Start
        /// </summary>


        public bool ListFillData(DataBase pActiveDataBase, ref DataTable ListDataTable, int SELECT_TOP_RecordsCount = 0, string Filter_String = "", string SORT_String = "")
        {
            ActiveDatabase = pActiveDataBase;
            MySaveDataToDatabaseForList = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            WorkingDataTableForList = new DataTable[1];

            MySaveDataToDatabaseForList[0].TableName = ViewName;
            MySaveDataToDatabaseForList[0].ID_FieldName = IDFieldName;
            // Overwritten by ListRefresh, which rebuilds the WHERE text from Filter_String and the
            // view permission.
            MySaveDataToDatabaseForList[0].WHERE_String = Filter_String;
            MySaveDataToDatabaseForList[0].SELECT_TOP_RecordsCount = SELECT_TOP_RecordsCount;

            return ListRefresh(ref ListDataTable, Filter_String, SORT_String);
        }



        /// <summary>
        /// Can be called again with a new filter or sort once ListFillData has created the struct
        /// array.
        /// </summary>
        public bool ListRefresh(ref DataTable ListDataTable, string Filter_String, string SORT_String)
        {

            MySaveDataToDatabaseForList[0].ORDERBY_String = SORT_String;

            if (!ActiveDatabase.IsTableReadable(TableName, ViewName))
            {
                // When the table is not readable, the "1=2" condition returns no rows instead of
                // an error.
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
            }
            else
            {
                // The WHERE text comes from GetViewPermission, which is given the view and the
                // caller's filter.
                MySaveDataToDatabaseForList[0].WHERE_String = ActiveDatabase.GetViewPermission(ViewName, Filter_String);
            }

            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout))
            {
                // Logs the failure, then drops the filter and sort and reads again. The retry
                // result is not checked, and the method still returns false.
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
                MySaveDataToDatabaseForList[0].WHERE_String = "1=2";
                MySaveDataToDatabaseForList[0].ORDERBY_String = "";
                MyDORVOTRO_Tools.ReadDataFromDatabase(-1, MySaveDataToDatabaseForList, WorkingDataTableForList, ActiveDatabase.DBCeConnection, ref DBCeSqlCeDataAdapter, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ref DBSqlDataAdapter, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
                try
                {
                    ListDataTable = WorkingDataTableForList[0];
                }
                catch { }
                return false;
            }

            ListDataTable = WorkingDataTableForList[0];
            return true;
        }
        /// <summary>
        /// Call This only for changes
        /// This is not refresh full list
        /// This just synchronize changes into ListDataTable
        /// </summary>
        /// <param name="ID_Values">ID of the changed record</param>




        public void ListSynchronizeOneRecord(DataTable ListDataTable, string ViewName, string ID_FieldName, int ID_Values)
        {
            // Updates one row in place using the ActiveDatabase field. The ViewName parameter
            // hides the field, and the key column is the class field IDFieldName.
            MyDORVOTRO_Tools.SynchronizeDataTableOneRecord(ListDataTable, ViewName, IDFieldName, ID_Values
                , ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }



        /// <summary>
        /// List part --End
        /// </summary>

        private DORVOTRO_Tools.SaveDataToDatabasestruct[] MySaveDataToDatabase;
        private DataTable[] WorkingDataTable;

    }
}

using System;
using System.Text;
using System.Data;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace GalmeBex
{
    /// <summary>
    /// custom methods collection is in here
    /// </summary>
    public partial class DORVOTRO_Tools
    {
        #region DB

        #region Transaction

        #region Auto Increment

        /// <summary>
        /// gets name of the field wich has auto increment attribute - MS SQL Server
        /// </summary>
        /// <param name="TableName">name of the table</param>
        /// <param name="DBConnection">DB connection</param>
        /// <param name="CommandTimeout">SQL command timeout seconds</param>
        /// <param name="oTrans">transaction</param>
        /// <returns>name of the field</returns>
        public string DBGetAutoIncColumn(string TableName, SqlConnection DBConnection, int CommandTimeout, SqlTransaction oTrans)
        {
            string retVal = "";

            string ErrCommand = "SELECT COLUMN_NAME " +
                                " FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS AS C" +
                                " JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE AS K" +
                                " ON C.TABLE_NAME = K.TABLE_NAME" +
                                " AND C.CONSTRAINT_CATALOG = K.CONSTRAINT_CATALOG" +
                                " AND C.CONSTRAINT_SCHEMA = K.CONSTRAINT_SCHEMA" +
                                " AND C.CONSTRAINT_NAME = K.CONSTRAINT_NAME" +
                                " WHERE CONSTRAINT_TYPE='PRIMARY KEY'" +
                                " AND K.TABLE_NAME=@TableName";

            SqlCommand sqlCmd = new SqlCommand(ErrCommand, DBConnection);
            sqlCmd.Parameters.AddWithValue("@TableName", TableName.Trim());
            try
            {
                if (oTrans != null)
                    sqlCmd.Transaction = oTrans;
                retVal = (string)sqlCmd.ExecuteScalar();

            }
            catch (SqlException SQLe)
            {
                ErrorNumber = 51109;
                ErrorDescription = SQLe.Errors[0].Message;
                ErrorCommand = ErrCommand;
            }
            catch (Exception e)
            {
                ErrorNumber = 51109;
                ErrorDescription = e.Message;
                ErrorCommand = ErrCommand;
            }

            return retVal;
        }
        /// <summary>
        /// gets name of the field wich has auto increment attribute - MS SQL CE
        /// </summary>
        /// <param name="TableName">name of the table</param>
        /// <param name="DBCeConnection">DB connection</param>
        /// <param name="CommandTimeout">SQL command timeout seconds</param>
        /// <param name="oCeTrans">transaction</param>
        /// <returns>name of the field</returns>
        public string DBGetAutoIncColumn(string TableName, SqlCeConnection DBCeConnection, int CommandTimeout, SqlCeTransaction oCeTrans)
        {
            string retVal = "";

            string ErrCommand = "SELECT COLUMN_NAME" +
                                " FROM INFORMATION_SCHEMA.INDEXES" +
                                " WHERE PRIMARY_KEY = 1" +
                                " AND TABLE_NAME = @TableName";

            SqlCeCommand sqlCeCmd = new SqlCeCommand(ErrCommand, DBCeConnection);
            sqlCeCmd.Parameters.AddWithValue("@TableName", TableName.Trim());
            try
            {
                sqlCeCmd.CommandTimeout = CommandTimeout;
                if (oCeTrans != null)
                    sqlCeCmd.Transaction = oCeTrans;
                retVal = (string)sqlCeCmd.ExecuteScalar();

            }
            catch (SqlCeException SQLe)
            {
                ErrorNumber = 51109;
                ErrorDescription = SQLe.Errors[0].Message;
                ErrorCommand = ErrCommand;
            }
            catch (Exception e)
            {
                ErrorNumber = 51109;
                ErrorDescription = e.Message;
                ErrorCommand = ErrCommand;
            }

            return retVal;
        }

        #endregion Auto Increment

        #region Identity

        /// <summary>
        /// set identity to zero in given view or table
        /// </summary>
        /// <param name="TableName">name of the table or view</param>
        /// <param name="ID_FieldName">name of the auto increment field</param>
        /// <param name="DBCeConnection">MS SQL CE DB connection</param>
        /// <param name="DBConnection">DB connection</param>
        /// <param name="CommandTimeout">SQL command timeout seconds</param>
        /// <param name="oCeTrans">MS SQL CE transaction</param>
        /// <param name="oTrans">transaction</param>
        public void SetTableIdentityZero(string TableName, string ID_FieldName, SqlCeConnection DBCeConnection, SqlConnection DBConnection, int CommandTimeout, SqlCeTransaction oCeTrans, SqlTransaction oTrans)
        {
            if (DBCeConnection != null && DBCeConnection.State == ConnectionState.Open)
            {
                string CountValue = GetValue("SELECT COUNT(*) FROM " + TableName, DBCeConnection, CommandTimeout, oCeTrans);
                if (CountValue == "0")
                {
                    RunSQLCommand("ALTER TABLE " + TableName + " ALTER COLUMN " + ID_FieldName + " IDENTITY (1,1)", DBCeConnection, CommandTimeout, false, oCeTrans, 0, "", "", 0);
                }
            }
            else
            {
                if (DBConnection != null && DBConnection.State == ConnectionState.Open)
                {
                    string CountValue = GetValue("SELECT COUNT(*) FROM " + TableName, DBConnection, CommandTimeout, oTrans);
                    if (CountValue == "0")
                    {
                        GetValue("DBCC CHECKIDENT ('[" + TableName.Replace("'", "''") + "]', RESEED, 0) ", DBConnection, CommandTimeout, oTrans);
                    }
                }
            }
        }

        /// <summary>
        /// insert blank child record without primary key. Auto ParentID is placed like second field
        /// </summary>
        /// <param name="TableName">name of the table</param>
        /// <param name="ID_FieldName">name of the primary key</param>
        /// <param name="pParentID">parent value</param>
        /// <param name="DBCeConnection">MS SQL CE DB connection</param>
        /// <param name="DBConnection">DB connection</param>
        /// <param name="CommandTimeout">SQL command timeout seconds</param>
        /// <param name="oCeTrans">MS SQL CE transaction</param>
        /// <param name="oTrans">transaction</param>
        /// <param name="DefaultFields">other field names</param>
        /// <param name="DefaultValues">other values to be calculated</param>
        /// <returns>ID/primary key of inserted record, ot 0 if nothing was gone</returns>
        public int InsertChildIntoDB(string TableName, string ID_FieldName, int pParentID, SqlCeConnection DBCeConnection, SqlConnection DBConnection, int CommandTimeout, SqlCeTransaction oCeTrans, SqlTransaction oTrans, string DefaultFields = "", string DefaultValues = "")
        {
            if (DBCeConnection != null && DBCeConnection.State == ConnectionState.Open)
                return InsertChildIntoDB(TableName, ID_FieldName, pParentID, DBCeConnection, CommandTimeout, oCeTrans, DefaultFields, DefaultValues);
            else
            {
                if (DBConnection != null && DBConnection.State == ConnectionState.Open)
                    return InsertChildIntoDB(TableName, ID_FieldName, pParentID, DBConnection, CommandTimeout, oTrans, DefaultFields, DefaultValues);
            }
            return 0;
        }

        /// <summary>
        /// insert blank child record without primary key. Auto ParentID is placed like second field
        /// </summary>
        /// <param name="TableName">name of the table</param>
        /// <param name="ID_FieldName">name of the primary key</param>
        /// <param name="pParentID">parent value</param>
        /// <param name="DBConnection">DB connection</param>
        /// <param name="CommandTimeout">SQL command timeout seconds</param>
        /// <param name="oTrans">transaction</param>
        /// <param name="DefaultFields">other field names</param>
        /// <param name="DefaultValues">other values to be calculated</param>
        /// <returns>ID/primary key of inserted record, ot 0 if nothing was gone</returns>
        public int InsertChildIntoDB( string TableName, string ID_FieldName, int pParentID, SqlConnection DBConnection, int CommandTimeout, SqlTransaction oTrans, string DefaultFields = "", string DefaultValues = "")
        {
            cleareErrorProps();
            string DefFields = (DefaultFields.Trim() == "") ? "" : "," + DefaultFields;
            string DefValues = (DefaultValues.Trim() == "") ? "" : "," + DefaultValues;

            int retVal = 0;
            string Command = "";
            SqlCommand sqlCmd;
            if (pParentID != 0)
            {
                Command =   "IF EXISTS (SELECT * FROM " + TableName + " WHERE " + ID_FieldName + " = @ParentID) BEGIN" +
                            "   INSERT INTO " + TableName + 
                            " (ParentID" + DefFields +
                            ") VALUES (@ParentID" + DefValues +
                            ");    SELECT CAST(scope_identity() AS int); END ELSE BEGIN    SELECT -1 END";

                sqlCmd = new SqlCommand(Command, DBConnection);
                sqlCmd.Parameters.Add("@ParentID", SqlDbType.Int).Value = pParentID;
            }
            else
            {
                Command =   "INSERT INTO " + TableName + 
                            " (ParentID" + DefFields +
                            ") VALUES (0" + DefValues +
                            ");    SELECT CAST(scope_identity() AS int); ";

                sqlCmd = new SqlCommand(Command, DBConnection);
            }

            try
            {
                sqlCmd.CommandTimeout = CommandTimeout;

                if (oTrans != null)
                    sqlCmd.Transaction = oTrans;

                object sqlResult = sqlCmd.ExecuteScalar().ToString();

                if (sqlResult != null)
                    retVal = GetIntValue(sqlResult.ToString());
                if (retVal == -1)
                {
                    retVal = 0;
                    throw new Exception("Parent doesn't exist.");
                }
                sqlCmd.Dispose();

            }
            catch (SqlException SQLe)
            {
                ErrorNumber = 51109;
                ErrorDescription = SQLe.Errors[0].Message;
                ErrorCommand = Command;
            }
            catch (Exception exSp)
            {
                ErrorNumber = 51109;
                ErrorDescription = exSp.Message;
                ErrorCommand = Command;
            }

            return retVal;
        }
        /// <summary>
        /// insert blank child record without primary key. Auto ParentID is placed like second field
        /// </summary>
        /// <param name="TableName">name of the table</param>
        /// <param name="ID_FieldName">name of the primary key</param>
        /// <param name="pParentID">parent value</param>
        /// <param name="DBCeConnection">MS SQL CE DB connection</param>
        /// <param name="CommandTimeout">SQL command timeout seconds</param>
        /// <param name="oCeTrans">MS SQL CE transaction</param>
        /// <param name="DefaultFields">other field names</param>
        /// <param name="DefaultValues">other values to be calculated</param>
        /// <returns>ID/primary key of inserted record, ot 0 if nothing was gone</returns>
        public int InsertChildIntoDB(string TableName, string ID_FieldName, int pParentID, SqlCeConnection DBCeConnection, int CommandTimeout, SqlCeTransaction oCeTrans, string DefaultFields = "", string DefaultValues = "")
        {
            string DefFields = (DefaultFields.Trim() == "") ? "" : "," + DefaultFields;
            string DefValues = (DefaultValues.Trim() == "") ? "" : "," + DefaultValues;

            string NameOfOriginalTable = TableName;

            NameOfOriginalTable = GetValue("TableName","OA_Views","ViewName=N'" + TableName.Replace("'", "''") + "'",DBCeConnection,CommandTimeout,oCeTrans);
            if (NameOfOriginalTable == "")
                NameOfOriginalTable = TableName;

            int retVal = 0;
            if (RunSQLCommand("INSERT INTO " + NameOfOriginalTable +
                              " (ParentID" + DefFields +
                              ") VALUES (" + pParentID + DefValues +
                              ") ",
                               DBCeConnection, CommandTimeout, false, oCeTrans, 0, "", "", 0))
            {

                cleareErrorProps();
                string cmdIdentity = "SELECT @@IDENTITY";
                SqlCeCommand sqlCeCmd = new SqlCeCommand(cmdIdentity, DBCeConnection);
                try
                {
                    if (oCeTrans != null)
                        sqlCeCmd.Transaction = oCeTrans;
                    SqlCeDataReader sqlDataReader = sqlCeCmd.ExecuteReader();
                    sqlDataReader.Read();
                    retVal = int.Parse(sqlDataReader[0].ToString());
                    sqlDataReader.Close();
                    sqlCeCmd.Dispose();


                }
                catch (SqlCeException SQLe)
                {
                    ErrorNumber = 51109;
                    ErrorDescription = SQLe.Errors[0].Message;
                    ErrorCommand = cmdIdentity;
                }
                catch (Exception exSp)
                {
                    ErrorNumber = 51109;
                    ErrorDescription = exSp.Message;
                    ErrorCommand = cmdIdentity;
                }
            }
            return retVal;
        }

        /// <summary>
        /// insert blank child record with primary key. No ParentID 
        /// </summary>
        /// <param name="TableName">name of the table</param>
        /// <param name="ID_FieldName">name of the primary key</param>
        /// <param name="DBCeConnection">MS SQL CE DB connection</param>
        /// <param name="DBConnection">DB connection</param>
        /// <param name="CommandTimeout">SQL command timeout seconds</param>
        /// <param name="oCeTrans">MS SQL CE transaction</param>
        /// <param name="oTrans">transaction</param>
        /// <param name="DefaultFields">other field names</param>
        /// <param name="DefaultValues">other values to be calculated</param>
        /// <returns>ID/primary key of inserted record, ot 0 if nothing was gone</returns>
        public int InsertRecordIntoDB(string TableName, string ID_FieldName, SqlCeConnection DBCeConnection, SqlConnection DBConnection, int CommandTimeout, SqlCeTransaction oCeTrans, SqlTransaction oTrans, string DefaultFields = "", string DefaultValues = "")
        {
            if (DBCeConnection != null && DBCeConnection.State == ConnectionState.Open)
                return InsertRecordIntoDB(TableName, ID_FieldName, DBCeConnection, CommandTimeout, oCeTrans, DefaultFields, DefaultValues);
            else
            {
                if (DBConnection != null && DBConnection.State == ConnectionState.Open)
                    return InsertRecordIntoDB(TableName, ID_FieldName, DBConnection, CommandTimeout, oTrans, DefaultFields, DefaultValues);
            }
            return 0;
        }

        /// <summary>
        /// insert blank child record with primary key. No ParentID 
        /// </summary>
        /// <param name="TableName">name of the table</param>
        /// <param name="ID_FieldName">name of the primary key</param>
        /// <param name="DBConnection">DB connection</param>
        /// <param name="CommandTimeout">SQL command timeout seconds</param>
        /// <param name="oTrans">transaction</param>
        /// <param name="DefaultFields">other field names</param>
        /// <param name="DefaultValues">other values to be calculated</param>
        /// <returns>ID/primary key of inserted record, ot 0 if nothing was gone</returns>
        public int InsertRecordIntoDB(string TableName, string ID_FieldName, SqlConnection DBConnection, int CommandTimeout, SqlTransaction oTrans, string DefaultFields = "", string DefaultValues = "")
        {
            cleareErrorProps();
            SqlCommand sqlCmd;

            int retVal = 0;
            string Command = "";
            if (DefaultFields == "")
            {
                Command =   "INSERT INTO " + TableName + 
                            " DEFAULT VALUES;    SELECT CAST(scope_identity() AS int); ";
            }
            else
            {
                Command =   "INSERT INTO " + TableName + 
                            " (" + DefaultFields +
                            ") VALUES (" + DefaultValues +
                            ");  SELECT CAST(scope_identity() AS int); ";
            }

            sqlCmd = new SqlCommand(Command, DBConnection);

            try
            {
                sqlCmd.CommandTimeout = CommandTimeout;
                if (oTrans != null)
                    sqlCmd.Transaction = oTrans;

                object sqlResult = sqlCmd.ExecuteScalar().ToString();
                if (sqlResult != null)
                    retVal = GetIntValue(sqlResult.ToString());

                if (retVal == 0)
                    throw new Exception("Can't add record.");

                sqlCmd.Dispose();

            }
            catch (SqlException SQLe)
            {
                ErrorNumber = 51109;
                ErrorDescription = SQLe.Message;
                ErrorCommand = Command;
            }
            catch (Exception exSp)
            {
                ErrorNumber = 51109;
                ErrorDescription = exSp.Message;
                ErrorCommand = Command;
            }
            return retVal;

        }
        /// <summary>
        /// insert blank child record with primary key. No ParentID 
        /// </summary>
        /// <param name="TableName">name of the table</param>
        /// <param name="ID_FieldName">name of the primary key</param>
        /// <param name="DBCeConnection">MS SQL CE DB connection</param>
        /// <param name="CommandTimeout">SQL command timeout seconds</param>
        /// <param name="oCeTrans">MS SQL CE transaction</param>
        /// <param name="DefaultFields">other field names</param>
        /// <param name="DefaultValues">other values to be calculated</param>
        /// <returns>ID/primary key of inserted record, ot 0 if nothing was gone</returns>
        public int InsertRecordIntoDB(string TableName, string ID_FieldName, SqlCeConnection DBCeConnection, int CommandTimeout, SqlCeTransaction oCeTrans, string DefaultFields = "", string DefaultValues = "")
        {
            cleareErrorProps();
            string defaults = "";
            string defVals = "";

            string NameOfOriginalTable = TableName;

            NameOfOriginalTable = GetValue("TableName","OA_Views","ViewName=N'" + TableName.Replace("'", "''") + "'",DBCeConnection,CommandTimeout,oCeTrans);

            if (DefaultFields == "")
            {
                if (NameOfOriginalTable == "")
                    defaults = ConstructDefaults(TableName, DBCeConnection);
                else
                    defaults = ConstructDefaults(NameOfOriginalTable, DBCeConnection);
            }
            else
            {
                defaults = "(" + DefaultFields + ")";
                defVals = " VALUES (" + DefaultValues + ")";
            }


            int retVal = 0;
            if (RunSQLCommand("INSERT INTO " + ((NameOfOriginalTable == "") ? TableName : NameOfOriginalTable) + defaults + defVals,
                                                              DBCeConnection, CommandTimeout, false, oCeTrans, 0, "", "", 0))
            {

                string cmdIdentity = "SELECT @@IDENTITY";
                SqlCeCommand sqlCeCmd = new SqlCeCommand(cmdIdentity, DBCeConnection);
                try
                {
                    if (oCeTrans != null)
                        sqlCeCmd.Transaction = oCeTrans;

                    SqlCeDataReader sqlDataReader = sqlCeCmd.ExecuteReader();
                    sqlDataReader.Read();
                    retVal = int.Parse(sqlDataReader[0].ToString());
                    sqlDataReader.Close();
                    sqlCeCmd.Dispose();


                }
                catch (SqlCeException SQLe)
                {
                    ErrorNumber = 51109;
                    ErrorDescription = SQLe.Errors[0].Message;
                    ErrorCommand = cmdIdentity;
                }
                catch (Exception exSp)
                {
                    ErrorNumber = 51109;
                    ErrorDescription = exSp.Message;
                    ErrorCommand = cmdIdentity;
                }
            }
            return retVal;

        }

        #endregion Identity

        #region Populates

        #region Tree Related

        private string LineIndention(int IndentionCount)
        {
            string indent = new string(' ', IndentionCount * 4);
            string retVal = "\n      " + indent;
            return retVal;
        }
        private string GetRootTableField(DataTable FieldsRecordSet, int CurrentRowIndex)
        {
            int par = int.Parse(FieldsRecordSet.Rows[CurrentRowIndex]["ParentID"].ToString());
            if (par == 0)
                return FieldsRecordSet.Rows[CurrentRowIndex]["Field"].ToString();
            else
            {
                do
                {
                    int cur = par;
                    par = -1;
                    for (int i = 0; i < FieldsRecordSet.Rows.Count; i++)
                    {
                        if (int.Parse(FieldsRecordSet.Rows[i]["ID"].ToString()) == cur)
                        {
                            par = int.Parse(FieldsRecordSet.Rows[i]["ParentID"].ToString());
                            CurrentRowIndex = i;
                            break;
                        }
                    }
                    if (par == 0)
                        return FieldsRecordSet.Rows[CurrentRowIndex]["Field"].ToString();
                }
                while (par != -1);
            }
            return "";
        }
        private string GetBaseTabelName(DataTable RelTableRecSet, DataTable FieldsRecordSet, string TableName_, int ParentIndex)
        {
            string Ind = "";
            for (int i = 0; i < FieldsRecordSet.Rows.Count; i++)
            {
                if (int.Parse(FieldsRecordSet.Rows[i]["ID"].ToString()) == ParentIndex)
                {
                    if (!GetTableIndex(RelTableRecSet, FieldsRecordSet, FieldsRecordSet.Rows[i]["RelatedTable"].ToString(), FieldsRecordSet.Rows[i]["Field"].ToString(), ref Ind, int.Parse(FieldsRecordSet.Rows[i]["ParentID"].ToString()), i))
                        return FieldsRecordSet.Rows[i]["RelatedTable"].ToString();
                    else
                        return Ind;
                }
            }
            return TableName_;
        }

        #endregion Tree Related

        #region Value / WHERE Methods

        /// <summary>
        /// gets binary value from table/view
        /// </summary>
        /// <param name="ValueFieldName">field name to get</param>
        /// <param name="TableName">name of table/view in SQL DB</param>
        /// <param name="WHEREstring">WHERE string condition</param>
        /// <param name="DBCeConnection">MS SQL CE DB connection</param>
        /// <param name="DBConnection">DB connection</param>
        /// <param name="CommandTimeout">SQL command timeout seconds</param>
        /// <param name="oCeTrans">MS SQL CE transaction</param>
        /// <param name="oTrans">transaction</param>
        /// <returns>binary value</returns>
        public byte[] GetValueBinary(string ValueFieldName, string TableName, string WHEREstring, SqlCeConnection DBCeConnection, SqlConnection DBConnection, int CommandTimeout, SqlCeTransaction oCeTrans, SqlTransaction oTrans)
        {
            if (DBCeConnection != null && DBCeConnection.State == ConnectionState.Open)
                return GetValueBinary(ValueFieldName, TableName, WHEREstring, DBCeConnection, CommandTimeout, oCeTrans);
            else
            {
                if (DBConnection != null && DBConnection.State == ConnectionState.Open)
                    return GetValueBinary(ValueFieldName, TableName, WHEREstring, DBConnection, CommandTimeout, oTrans);
            }
            return null;
        }

        /// <summary>
        /// gets binary value from table/view
        /// </summary>
        /// <param name="ValueFieldName">field name to get</param>
        /// <param name="TableName">name of table/view in SQL DB</param>
        /// <param name="WHEREstring">WHERE string condition</param>
        /// <param name="DBConnection">DB connection</param>
        /// <param name="CommandTimeout">SQL command timeout seconds</param>
        /// <param name="oTrans">transaction</param>
        /// <returns>binary value</returns>
        public byte[] GetValueBinary(string ValueFieldName, string TableName, string WHEREstring, SqlConnection DBConnection, int CommandTimeout, SqlTransaction oTrans)
        {
            byte[] retVal = null;
            string command = "SELECT  " + ValueFieldName + " FROM " + TableName;
            if (WHEREstring != "")
                command = command + " WHERE " + WHEREstring;

            try
            {
                using(SqlCommand seReadFile = new SqlCommand(command,DBConnection))
                {
                    seReadFile.CommandTimeout = CommandTimeout;
                    if (oTrans != null)
                        seReadFile.Transaction = oTrans;

                    using (SqlDataReader rdrData = seReadFile.ExecuteReader())
                    {
                        rdrData.Read();


                        long offset = rdrData.GetBytes(0, 0, null, 0, 0);

                        retVal = new byte[offset];
                        long endOff = rdrData.GetBytes(0, 0, retVal, 0, (int)offset);
                    }
                }

            }
            catch (SqlException SQLe)
            {
                ErrorNumber = 51109;
                ErrorDescription = SQLe.Errors[0].Message;
                ErrorCommand = command;
            }
            catch (Exception exSp)
            {
                ErrorNumber = 51109;
                ErrorDescription = exSp.Message;
                ErrorCommand = command;
            }
            return retVal;
        }
        /// <summary>
        /// gets binary value from table/view
        /// </summary>
        /// <param name="ValueFieldName">field name to get</param>
        /// <param name="TableName">name of table/view in SQL DB</param>
        /// <param name="WHEREstring">WHERE string condition</param>
        /// <param name="DBCeConnection">MS SQL CE DB connection</param>
        /// <param name="CommandTimeout">SQL command timeout seconds</param>
        /// <param name="oCeTrans">MS SQL CE transaction</param>
        /// <returns>binary value</returns>
        public byte[] GetValueBinary(string ValueFieldName, string TableName, string WHEREstring, SqlCeConnection DBCeConnection, int CommandTimeout, SqlCeTransaction oCeTrans)
        {
            byte[] retVal = null;
            string command = "SELECT  " + ValueFieldName + " FROM " + TableName;
            if (WHEREstring != "")
                command = command + " WHERE " + WHEREstring;

            try
            {
                using (SqlCeCommand seReadFile = new SqlCeCommand(command, DBCeConnection))
                {
                    if (oCeTrans != null)
                        seReadFile.Transaction = oCeTrans;

                    SqlCeDataReader rdrData = seReadFile.ExecuteReader();
                    rdrData.Read();


                    long offset = rdrData.GetBytes(0, 0, null, 0, 0);

                    retVal = new byte[offset];
                    long endOff = rdrData.GetBytes(0, 0, retVal, 0, (int)offset);
                }

            }
            catch (SqlCeException SQLe)
            {
                ErrorNumber = 51109;
                ErrorDescription = SQLe.Errors[0].Message;
                ErrorCommand = command;
            }
            catch (Exception exSp)
            {
                ErrorNumber = 51109;
                ErrorDescription = exSp.Message;
                ErrorCommand = command;
            }
            return retVal;
        }
        /// <summary>
        /// gets field name from in brackets text
        /// </summary>
        /// <param name="SourceStringWithFieldName">text with field in brackets</param>
        /// <returns>field name</returns>
        public string GetFieldNameFromStringWithoutBrackets(string SourceStringWithFieldName)
        {
            int p = SourceStringWithFieldName.IndexOf("[");
            int p1 = SourceStringWithFieldName.IndexOf("]");
            string valueParentField = SourceStringWithFieldName;
            if (p1 > p)
                valueParentField = SourceStringWithFieldName.Substring(p + 1, p1 - p - 1);
            return valueParentField;
        }
        /// <summary>
        /// finds value in given datatable
        /// </summary>
        /// <param name="pDataTable">table to search on</param>
        /// <param name="FieldNameForFind">field to find criteria</param>
        /// <param name="FindWhat">find this value</param>
        /// <param name="StartRow">search start row</param>
        /// <param name="UpDirection">false=down, true=up - search direction</param>
        /// <returns>finded position</returns>
        public int FindInDataTable(DataTable pDataTable, string FieldNameForFind, string FindWhat, int StartRow = 0, bool UpDirection = false)
        {
            if (pDataTable == null)
                return -1;

            if (!UpDirection)
            {
                for (int i = StartRow; i < pDataTable.Rows.Count; i++)
                {
                    try
                    {
                        if (pDataTable.Rows[i].RowState == DataRowState.Deleted)
                            continue;

                        if (pDataTable.Rows[i][FieldNameForFind].ToString().Trim() == FindWhat.Trim())
                        {
                            return i;
                        }
                    }
                    catch
                    {
                        return -1;
                    }
                }
            }
            else
            {
                if (StartRow >= pDataTable.Rows.Count)
                    return -1;


                for (int i = StartRow; i >= 0; i--)
                {
                    try
                    {
                        if (pDataTable.Rows[i].RowState == DataRowState.Deleted)
                            continue;

                        if (pDataTable.Rows[i][FieldNameForFind].ToString().Trim() == FindWhat.Trim())
                        {
                            return i;
                        }
                    }
                    catch
                    {
                        return -1;
                    }
                }
            }

            return -1;
        }
        /// <summary>
        /// finds value in given datatable
        /// </summary>
        /// <param name="pDataTableRow">DataRow collection to search on</param>
        /// <param name="FieldNameForFind">field to find criteria</param>
        /// <param name="FindWhat">find this value</param>
        /// <param name="StartRow">search start row</param>
        /// <param name="UpDirection">false=down, true=up - search direction</param>
        /// <returns>finded position</returns>
        public int FindInDataTable(DataRow[] pDataTableRow, string FieldNameForFind, string FindWhat, int StartRow = 0, bool UpDirection = false)
        {
            if (pDataTableRow == null)
                return -1;

            if (!UpDirection)
            {
                for (int i = StartRow; i < pDataTableRow.Length; i++)
                {
                    try
                    {
                        if (pDataTableRow[i].RowState == DataRowState.Deleted)
                            continue;

                        if (pDataTableRow[i][FieldNameForFind].ToString().Trim() == FindWhat.Trim())
                        {
                            return i;
                        }
                    }
                    catch
                    {
                        return -1;
                    }
                }
            }
            else
            {
                if (StartRow >= pDataTableRow.Length)
                    return -1;


                for (int i = StartRow; i >= 0; i--)
                {
                    try
                    {
                        if (pDataTableRow[i].RowState == DataRowState.Deleted)
                            continue;

                        if (pDataTableRow[i][FieldNameForFind].ToString().Trim() == FindWhat.Trim())
                        {
                            return i;
                        }
                    }
                    catch
                    {
                        return -1;
                    }
                }
            }

            return -1;
        }
        /// <summary>
        /// Gets value from given datatable
        /// </summary>
        /// <param name="pDataTable">table to search on</param>
        /// <param name="ResultFieldName">field to get value from finded row</param>
        /// <param name="FieldNameForFind">field to find criteria</param>
        /// <param name="FindWhat">find this value</param>
        /// <param name="StartRow">search start row</param>
        /// <returns>finded result value</returns>
        public string GetValueFromDataTable(DataTable pDataTable, string ResultFieldName, string FieldNameForFind, string FindWhat, int StartRow = 0)
        {
            if (pDataTable == null)
                return "";

            for (int i = StartRow; i < pDataTable.Rows.Count; i++)
            {
                try
                {
                    if (pDataTable.Rows[i].RowState == DataRowState.Deleted)
                        continue;

                    if (pDataTable.Rows[i][FieldNameForFind].ToString().Trim() == FindWhat.Trim())
                    {
                        return pDataTable.Rows[i][ResultFieldName].ToString();
                    }
                }
                catch
                {
                    return "";
                }
            }

            return "";
        }
        /// <summary>
        /// finds value in given datatable. except given row omit position
        /// </summary>
        /// <param name="pDataTable">table to search on</param>
        /// <param name="FieldNameForFind">field to find criteria</param>
        /// <param name="FindWhat">find this value</param>
        /// <param name="OmitPosition_UseMinusOneForIgnore">position to omit. if -1 - ignore</param>
        /// <returns>finded position</returns>
        public int FindInDataTableExceptOne(DataTable pDataTable, string FieldNameForFind, string FindWhat, int OmitPosition_UseMinusOneForIgnore)
        {
            for (int i = 0; i < pDataTable.Rows.Count; i++)
            {
                if (pDataTable.Rows[i].RowState == DataRowState.Deleted)
                    continue;

                if (pDataTable.Rows[i][FieldNameForFind].ToString() == FindWhat.Trim() && i != OmitPosition_UseMinusOneForIgnore)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// finds record in previously as sorted given Table/DataTable. When finds or not finds, it gets result - in any scenario row for insert.
        /// </summary>
        /// <param name="SortedDataTableByID">correctly sorted table</param>
        /// <param name="IDFieldName">name of ID field</param>
        /// <param name="IDValue">value for compares</param>
        /// <param name="StartRow">from wich position start comparing</param>
        /// <returns></returns>
        public int FindIDInDataTable(DataTable SortedDataTableByID, string IDFieldName, int IDValue, ref int StartRow)
        {
            for (int i = StartRow; i < SortedDataTableByID.Rows.Count; i++)
            {
                int val = GetIntValue(SortedDataTableByID.Rows[i][IDFieldName].ToString());

                if (IDValue <= val)
                {
                    if (IDValue == val)
                    {
                        StartRow = i;
                        return i;
                    }
                    else
                    {
                        if (IDValue < val)
                        {
                            StartRow = i;
                            return -1;
                        }
                    }
                }
                
            }
            StartRow = SortedDataTableByID.Rows.Count;
            return -1;
        }
        /// <summary>
        /// finds record in previously as sorted given Table/DataTable. When finds or not finds, it gets result - in any scenario row for insert.
        /// </summary>
        /// <param name="SortedDataTableRowByID">correctly sorted collection</param>
        /// <param name="IDFieldName">name of ID field</param>
        /// <param name="IDValue">value for compares</param>
        /// <param name="StartRow">from wich position start comparing</param>
        /// <returns></returns>
        public int FindIDInDataTable(DataRow[] SortedDataTableRowByID, string IDFieldName, int IDValue, ref int StartRow)
        {
            for (int i = StartRow; i < SortedDataTableRowByID.Length; i++)
            {
                int val = GetIntValue(SortedDataTableRowByID[i][IDFieldName].ToString());

                if (IDValue <= val)
                {
                    if (IDValue == val)
                    {
                        StartRow = i;
                        return i;
                    }
                    else
                    {
                        if (IDValue < val)
                        {
                            StartRow = i;
                            return -1;
                        }
                    }
                }

            }
            StartRow = SortedDataTableRowByID.Length;
            return -1;
        }

        #region String Value

        /// <summary>
        /// gets value from table/view
        /// </summary>
        /// <param name="FieldName">field name to get</param>
        /// <param name="TableName">name of table/view in SQL DB</param>
        /// <param name="WHEREstring">WHERE string condition</param>
        /// <param name="DBCeConnection">MS SQL CE DB connection</param>
        /// <param name="DBConnection">DB connection</param>
        /// <param name="CommandTimeout">SQL command timeout seconds</param>
        /// <param name="oCeTrans">MS SQL CE transaction</param>
        /// <param name="oTrans">transaction</param>
        /// <returns>string value</returns>
        public string GetValue(string FieldName, string TableName, string WHEREstring, SqlCeConnection DBCeConnection, SqlConnection DBConnection, int CommandTimeout, SqlCeTransaction oCeTrans, SqlTransaction oTrans)
        {
            if (DBCeConnection != null && DBCeConnection.State == ConnectionState.Open)
                return GetValue(FieldName, TableName, WHEREstring, DBCeConnection, CommandTimeout, oCeTrans);
            else
            {
                if (DBConnection != null && DBConnection.State == ConnectionState.Open)
                    return GetValue(FieldName, TableName, WHEREstring, DBConnection, CommandTimeout, oTrans);
            }
            return "";
        }

        /// <summary>
        /// gets value from table/view
        /// </summary>
        /// <param name="FieldName">field name to get</param>
        /// <param name="TableName">name of table/view in SQL DB</param>
        /// <param name="WHEREstring">WHERE string condition</param>
        /// <param name="DBCeConnection">MS SQL CE DB connection</param>
        /// <param name="CommandTimeout">SQL command timeout seconds</param>
        /// <param name="oCeTrans">MS SQL CE transaction</param>
        /// <returns>string value</returns>
        public string GetValue(string FieldName, string TableName, string WHEREstring, SqlCeConnection DBCeConnection, int CommandTimeout, SqlCeTransaction oCeTrans)
        {
            cleareErrorProps();
            string retVal = "";


            string viewDefinition = "";

            try
            {
                using (SqlCeCommand sqcCmdV = new SqlCeCommand("SELECT [ViewDeclaration] FROM [OA_Views] WHERE [ViewName] =@ViewName", DBCeConnection))
                {
                    sqcCmdV.Parameters.AddWithValue("@ViewName", TableName);
                    if (oCeTrans != null)
                        sqcCmdV.Transaction = oCeTrans;

                    object resObj = sqcCmdV.ExecuteScalar();
                    if (resObj != null)
                        viewDefinition = resObj.ToString();
                }
            }
            catch
            {
            }


            string Command = "";

            try
            {
                if (viewDefinition == "")
                    Command = "SELECT  " + FieldName + " FROM " + TableName + " " + GlueWHERE(WHEREstring);
                else
                    Command = "SELECT " + FieldName + " FROM (" + viewDefinition + " ) AS " + TableName + " " + GlueWHERE(WHEREstring);

                using (SqlCeCommand sqlCeCmd = new SqlCeCommand(Command, DBCeConnection))
                {
                    if (oCeTrans != null)
                        sqlCeCmd.Transaction = oCeTrans;

                    object sqlResult = sqlCeCmd.ExecuteScalar();
                    if (sqlResult == null)
                        return retVal;

                    retVal = sqlResult.ToString();
                }
            }
            catch (SqlCeException SQLe)
            {
                ErrorNumber = 51109;
                ErrorDescription = SQLe.Errors[0].Message;
                ErrorCommand = Command;
            }
            catch (Exception exSp)
            {
                ErrorNumber = 51109;
                ErrorDescription = exSp.Message;
                ErrorCommand = Command;
            }
            return retVal;
        }
        /// <summary>
        /// gets value from table/view
        /// </summary>
        /// <param name="FieldName">field name to get</param>
        /// <param name="TableName">name of table/view in SQL DB</param>
        /// <param name="WHEREstring">WHERE string condition</param>
        /// <param name="DBConnection">DB connection</param>
        /// <param name="CommandTimeout">SQL command timeout seconds</param>
        /// <param name="oTrans">transaction</param>
        /// <returns>string value</returns>
        public string GetValue(string FieldName, string TableName, string WHEREstring, SqlConnection DBConnection, int CommandTimeout, SqlTransaction oTrans)
        {
            cleareErrorProps();
            string retVal = "";

            string Command = "SELECT " + FieldName + " FROM " + TableName + " " + GlueWHERE(WHEREstring);

            try
            {
                using (SqlCommand sqlCmd = new SqlCommand(Command, DBConnection))
                {
                    sqlCmd.CommandTimeout = CommandTimeout;
                    if (oTrans != null)
                        sqlCmd.Transaction = oTrans;

                    object sqlResult = sqlCmd.ExecuteScalar();
                    if (sqlResult == null)
                        return retVal;

                    retVal = sqlResult.ToString();
                }
            }
            catch (SqlException SQLe)
            {
                ErrorNumber = 51109;
                ErrorDescription = SQLe.Errors[0].Message;
                ErrorCommand = Command;
            }
            catch (Exception exSp)
            {
                ErrorNumber = 51109;
                ErrorDescription = exSp.Message;
                ErrorCommand = Command;
            }
            return retVal;
        }
        /// <summary>
        /// gets value from table/view
        /// </summary>
        /// <param name="SQLCommand">SQL string command, ready for execution</param>
        /// <param name="DBCeConnection">MS SQL CE DB connection</param>
        /// <param name="DBConnection">DB connection</param>
        /// <param name="CommandTimeout">SQL command timeout seconds</param>
        /// <param name="oCeTrans">MS SQL CE transaction</param>
        /// <param name="oTrans">transaction</param>
        /// <returns>string value</returns>
        public string GetValue(string SQLCommand, SqlCeConnection DBCeConnection, SqlConnection DBConnection, int CommandTimeout, SqlCeTransaction oCeTrans, SqlTransaction oTrans)
        {
            if (DBCeConnection != null && DBCeConnection.State == ConnectionState.Open)
                return GetValue(SQLCommand, DBCeConnection, CommandTimeout, oCeTrans);
            else
            {
                if (DBConnection != null && DBConnection.State == ConnectionState.Open)
                    return GetValue(SQLCommand, DBConnection, CommandTimeout, oTrans);
            }
            return "";
        }

        /// <summary>
        /// gets value from table/view
        /// </summary>
        /// <param name="SQLCommand">SQL string command, ready for execution</param>
        /// <param name="DBConnection">DB connection</param>
        /// <param name="CommandTimeout">SQL command timeout seconds</param>
        /// <param name="oTrans">transaction</param>
        /// <returns>string value</returns>
        public string GetValue(string SQLCommand, SqlConnection DBConnection, int CommandTimeout, SqlTransaction oTrans)
        {
            cleareErrorProps();
            string retVal = "";

            SqlCommand sqlCmd;
            try
            {
                sqlCmd = new SqlCommand(SQLCommand, DBConnection);
                sqlCmd.CommandTimeout = CommandTimeout;
                if (oTrans != null)
                    sqlCmd.Transaction = oTrans;
                object sqlResult = sqlCmd.ExecuteScalar();
                if (sqlResult == null)
                    return retVal;

                retVal = sqlResult.ToString();

                sqlCmd.Dispose();

            }
            catch (SqlException SQLe)
            {
                ErrorNumber = 51109;
                ErrorDescription = SQLe.Errors[0].Message;
                ErrorCommand = SQLCommand;
            }
            catch (Exception exSp)
            {
                ErrorNumber = 51109;
                ErrorDescription = exSp.Message;
                ErrorCommand = SQLCommand;
            }
            return retVal;
        }
        /// <summary>
        /// gets value from table/view
        /// </summary>
        /// <param name="SQLCommand">SQL string command, ready for execution</param>
        /// <param name="DBCeConnection">MS SQL CE DB connection</param>
        /// <param name="CommandTimeout">SQL command timeout seconds</param>
        /// <param name="oCeTrans">MS SQL CE transaction</param>
        /// <returns>string value</returns>
        public string GetValue(string SQLCommand, SqlCeConnection DBCeConnection, int CommandTimeout, SqlCeTransaction oCeTrans)
        {
            cleareErrorProps();
            string retVal = "";

            try
            {
                SqlCeCommand sqlCeCmd = new SqlCeCommand(SQLCommand, DBCeConnection);
                if (oCeTrans != null)
                    sqlCeCmd.Transaction = oCeTrans;

                object sqlResult = sqlCeCmd.ExecuteScalar();
                if (sqlResult == null)
                    return retVal;

                retVal = sqlResult.ToString();

                sqlCeCmd.Dispose();

            }
            catch (SqlCeException SQLe)
            {
                ErrorNumber = 51109;
                ErrorDescription = SQLe.Errors[0].Message;
                ErrorCommand = SQLCommand;
            }
            catch (Exception exSp)
            {
                ErrorNumber = 51109;
                ErrorDescription = exSp.Message;
                ErrorCommand = SQLCommand;
            }
            return retVal;
        }
        #endregion String Value

        #endregion Value / WHERE Methods

        #endregion Populates

        #endregion Transaction

        #endregion DB
    }

}

/*
 * Reads schema information, either the columns of one table or the list of all tables, from a SQL
 * Server Compact connection or a SQL Server connection. The two-connection overloads try the
 * Compact connection first, fall back to the server connection and return null when neither
 * qualifies. The single-connection overloads run the query, catch errors and still return a table,
 * possibly empty. A caught error leaves its text in ErrorDescription, which a successful call does
 * not clear.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;

namespace OA_BusinessObject
{
    public class DatabaseTools
    {
        /// <summary>
        /// Holds the text of the last caught error and keeps it until another error overwrites it.
        /// </summary>
        public string ErrorDescription = "";

        /// <summary>
        /// The Compact connection is used when it is open; an open server connection is used only
        /// otherwise.
        /// </summary>
        public DataTable DBTableColumnNames(string TableName, SqlCeConnection DBCeConnection, SqlConnection DBConnection)
        {
            if (DBCeConnection != null && DBCeConnection.State == ConnectionState.Open)
                return DBTableColumnNames(TableName, DBCeConnection);
            if (DBConnection != null && DBConnection.State == ConnectionState.Open)
                return DBTableColumnNames(TableName, DBConnection);
            return null;
        }

        public DataTable DBTableColumnNames(string TableName, SqlConnection DBConnection)
        {
            DataTable DataTableColumnNames = new DataTable();
            try
            {
                // The table name is trimmed and bound as a parameter, so " OA_Country " matches
                // OA_Country. Each result row is one full INFORMATION_SCHEMA.COLUMNS row.
                SqlDataAdapter DBSqlDataAdapter = new SqlDataAdapter("SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @TableName", DBConnection);
                DBSqlDataAdapter.SelectCommand.Parameters.AddWithValue("@TableName", TableName.Trim());
                DBSqlDataAdapter.Fill(DataTableColumnNames);
            }
            catch (Exception e)
            {
                // Every exception type is caught here, and only its message is kept.
                ErrorDescription = e.Message;
            }
            return DataTableColumnNames;
        }

        public DataTable DBTableColumnNames(string TableName, SqlCeConnection DBCeConnection)
        {
            DataTable DataTableColumnNames = new DataTable();

            try
            {
                SqlCeDataAdapter DBCeSqlCeDataAdapter = new SqlCeDataAdapter("SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @TableName", DBCeConnection);
                DBCeSqlCeDataAdapter.SelectCommand.Parameters.AddWithValue("@TableName", TableName.Trim());
                DBCeSqlCeDataAdapter.Fill(DataTableColumnNames);
            }
            catch (SqlCeException e)
            {
                // Clears the text, then appends one block per error in the collection, numbered
                // from 0.
                ErrorDescription = "";
                for (var i = 0; i < e.Errors.Count; i++)
                    ErrorDescription += "Index #" + i + "\n" + "Message: " + e.Errors[i].Message + "\n" + "Source: " + e.Errors[i].Source + "\n";
            }
            return DataTableColumnNames;
        }

        public DataTable DBTableNames(SqlCeConnection DBCeConnection, SqlConnection DBConnection)
        {
            // Unlike DBTableColumnNames, this picks the Compact connection whenever it is
            // non-null, whether or not it is open.
            if (DBCeConnection != null)
                return DBTableNames(DBCeConnection);
            if (DBConnection != null && DBConnection.State == ConnectionState.Open)
                return DBTableNames(DBConnection);
            return null;
        }

        public DataTable DBTableNames(SqlConnection DBConnection)
        {
            DataTable DataTableTables = new DataTable();
            try
            {
                // GetSchema("Tables") returns the provider's table metadata. Sorting the default
                // view by TABLE_NAME and copying it with ToTable gives a new table in name order.
                DataTableTables = DBConnection.GetSchema("Tables");
                DataTableTables.DefaultView.Sort = "[TABLE_NAME]";
                DataTableTables = DataTableTables.DefaultView.ToTable();
            }
            catch (SqlException e)
            {
                ErrorDescription = "";
                // Server errors also record the line number and procedure for each entry.
                for (var i = 0; i < e.Errors.Count; i++)
                    ErrorDescription += "Index #" + i + "\n" + "Message: " + e.Errors[i].Message + "\n" + "LineNumber: " + e.Errors[i].LineNumber + "\n" + "Source: " + e.Errors[i].Source + "\n" + "Procedure: " + e.Errors[i].Procedure + "\n";
            }
            return DataTableTables;
        }

        public DataTable DBTableNames(SqlCeConnection DBCeConnection)
        {
            DataTable DataTableTables = new DataTable();

            try
            {
                // Compact tables are listed by querying INFORMATION_SCHEMA.TABLES, then sorted the
                // same way as in the server overload.
                var DBCeSqlCeDataAdapter = new SqlCeDataAdapter("SELECT * FROM INFORMATION_SCHEMA.TABLES", DBCeConnection);
                DBCeSqlCeDataAdapter.Fill(DataTableTables);
                DataTableTables.DefaultView.Sort = "[TABLE_NAME]";
                DataTableTables = DataTableTables.DefaultView.ToTable();
            }
            catch (SqlCeException e)
            {
                ErrorDescription = "";
                for (var i = 0; i < e.Errors.Count; i++)
                    ErrorDescription += "Index #" + i + "\n" + "Message: " + e.Errors[i].Message + "\n" + "Source: " + e.Errors[i].Source + "\n";
            }
            return DataTableTables;
        }
    }
}

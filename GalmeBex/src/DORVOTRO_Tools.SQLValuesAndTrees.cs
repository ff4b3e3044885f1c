/*
 * Provides helpers that turn values into SQL literals, parse and round numbers, and copy DataTable
 * rows by column name. It also walks a self-referencing table whose rows point to a parent through
 * a [ParentID] column and carry [Leaf] and [Level] columns. Each tree operation comes in a
 * SqlCeConnection form and a SqlConnection form, and the entry points that take both connections
 * pick one by checking whether its State is Open. Tree walks recurse with one query per node and
 * build comma-separated ID strings through ref parameters; the SQL is built by joining table,
 * column and ID text. Several methods report failure through the shared ErrorDescription,
 * ErrorNumber and ErrorCommand members instead of throwing, so callers check them after the call.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Globalization;
using System.Data.Common;
using System.Runtime.CompilerServices;

namespace GalmeBex
{
    /// <summary>
    /// Class DORVOTRO_Tools
    /// </summary>
    public partial class DORVOTRO_Tools
    {
        /// <summary>
        /// Null or empty input gives 0 with no error. Text that long.Parse rejects under the
        /// current culture, such as "12.5" or a value past Int64 range, also gives 0 but leaves the
        /// exception message in ErrorDescription. That message is the only way a caller can tell a
        /// failed parse from a real zero.
        /// </summary>
        public long GetLongValue(string SourceValue)
        {
            // Cleared first so that a message left by an earlier call is not read as a failure of
            // this one.
            ErrorDescription = "";
            try
            {
                if (string.IsNullOrEmpty(SourceValue))
                    return 0;
                else
                    return long.Parse(SourceValue);
            }
            catch (Exception exp2)
            {

                ErrorDescription = exp2.Message;
            }
            return 0;
        }

        /// <summary>
        /// This function check whether the string is numeric or not.
        /// </summary>
        /// <param name="SourceValue"> String SourceValue </param>
        /// <returns>boolean result</returns>
        public bool IsStringNumber(string SourceValue)
        {
            ErrorDescription = "";
            try
            {
                // NumberStyles.Any with the invariant format accepts signs, surrounding
                // whitespace, thousands commas, a '.' decimal point, exponents and parentheses. So
                // "1,234.5" and "(3)" count as numbers, while "1.234,5" does not. Null input makes
                // TryParse return false.
                return double.TryParse(Convert.ToString(SourceValue), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out double diui);
            }
            catch (Exception exp2)
            {

                ErrorDescription = exp2.Message;
            }
            return false;
        }

        /// <summary>
        /// This function check whether the string is an integer or not.
        /// </summary>
        /// <param name="SourceValue"> String SourceValue </param>
        /// <returns>boolean result</returns>
        public bool IsStringAnInteger(string SourceValue)
        {
            ErrorDescription = "";
            try
            {
                // Uses the same styles as IsStringNumber, but the value must also fit in Int32, so
                // "3000000000" returns false even though it is numeric.
                return int.TryParse(Convert.ToString(SourceValue), NumberStyles.Any, NumberFormatInfo.InvariantInfo, out int diui);
            }
            catch (Exception exp2)
            {

                ErrorDescription = exp2.Message;
            }
            return false;
        }

        /// <summary>
        /// This function convert a DateTime value to a string that can be used in SQL strings.
        /// </summary>
        /// <param name="SourceDate"> DateTime SourceValue </param>
        /// <returns>String Value</returns>
        public string SQLDate(DateTime SourceDate)
        {
            // Month and day are not zero-padded and the time of day is dropped. The literal
            // carries its own single quotes, so it can be joined straight into a statement.
            return "'" + SourceDate.Year + "-" + SourceDate.Month + "-" + SourceDate.Day + "'";
        }
        /// <summary>
        /// This function convert a DateTime value to a string that can be used in SQL strings.
        /// </summary>
        /// <param name="SourceDate"> DateTime SourceValue </param>
        /// <returns>String Value</returns>
        public string SQLDateTime(DateTime SourceDate, bool isDBCompactEdition = true)
        {
            // The invariant culture and the 24-hour "HH" keep this literal identical on every
            // machine, whatever its regional settings, and it still carries its own quotes.
            return "'" + SourceDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
        }
        /// <summary>
        /// Converts decimal separators to a regional independent string.
        /// </summary>
        public string SQLNumber(string SourceNumber)
        {
            // Group separators are removed before the decimal separator is replaced. For example,
            // "1.234,5" with ',' as the decimal separator and '.' as the group separator becomes
            // "1234,5" and then "1234.5". A group separator equal to the decimal separator (the UI
            // culture differs from the formatting culture) is not removed.
            if (groupSeparator != DecimalSeparator)
                SourceNumber = SourceNumber.Replace(groupSeparator, "");
            SourceNumber = SourceNumber.Replace(DecimalSeparator, ".");
            return SourceNumber;
        }
        /// <summary>
        /// This function convert a Boolean value to a string that can be used in SQL strings.
        /// </summary>
        /// <param name="SourceBoolean"> Boolean SourceValue </param>
        /// <returns>String Value [0 for False,1 for True]</returns>
        public string SQLBoolean(bool SourceBoolean)
        {
            if (SourceBoolean)
                return "1";
            else
                return "0";
        }

        /// <summary>
        /// Accepts only text that parses as an Int64 under the invariant culture; surrounding
        /// whitespace and a leading sign are allowed, so " 42" becomes "42". Any other input
        /// becomes the bare literal NULL, so non-numeric text never reaches the SQL as-is.
        /// </summary>
        private static string SQLIDValue(string ID_Value)
        {
            return long.TryParse(ID_Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long id) ? id.ToString(CultureInfo.InvariantCulture) : "NULL";
        }
        /// <summary>
        /// Enhanced function for round number.
        /// </summary>
        /// <param name="number"> decimal number</param>
        /// <param name="digit"> int digit</param>
        /// <returns>decimal : rounded value</returns>
        public decimal Round(decimal number, int digit)
        {
            decimal result;
            // Scales the number so that the digit being rounded sits just left of the decimal
            // point. For Round(2.345m, 2), divider is 100 and ActionNumber is 234.5.
            int divider = (int)Math.Pow(10, digit);
            decimal ActionNumber = number * divider;
            decimal reminder;
            // Works on the magnitude so that the truncating (ulong) casts below act as floor. The
            // sign is put back at the end, which rounds halves away from zero: -2.345 becomes
            // -2.35.
            if (number < 0) ActionNumber = ActionNumber * -1;
            // For a value of at least 1, x % floor(x) gives its fractional part: 234.5 % 234 =
            // 0.5. Below 1 the value itself is the fraction, and the modulo would divide by zero.
            if ((ulong)ActionNumber != 0)
                reminder = ActionNumber % (decimal)(ulong)ActionNumber;
            else
                reminder = ActionNumber;
            // A fraction of 0.5 or more rounds the scaled value up: 234.5 becomes 235, and
            // dividing by 100 gives 2.35. A scaled 234.4 stays at 234 and gives 2.34. The variable
            // reminder is reused to hold the rounded result.
            if (reminder < 0.5m)
                reminder = (decimal)(ulong)ActionNumber / divider;
            else
                reminder = (decimal)((ulong)ActionNumber + 1) / divider;
            if (number < 0) reminder = reminder * -1;
            result = reminder;
            return result;
        }

        /// <summary>
        /// This function check column existance in a datatable.
        /// </summary>
        /// <param name="SoursDataTable"> DataTable</param>
        /// <param name="FieldName"> String FieldName</param>
        /// <returns>boolean : result</returns>
        public bool CheckColumnExistanceInDataTable(DataTable SoursDataTable, string FieldName)
        {
            foreach (DataColumn column in SoursDataTable.Columns)
            {
                // The match ignores case because both names are upper-cased with the current
                // culture. A null FieldName throws.
                if (column.ColumnName.ToUpper() == FieldName.ToUpper())
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Combine a string array to comma separated string.
        /// </summary>
        /// <param name="ArrayString"> string[] ArrayString</param>
        /// <returns>string : comma separated string</returns>
        public string CombineArrayToCommaDelimitedString(string[] ArrayString)
        {
            string result = "";
            // Each element is followed by a comma and the last comma is trimmed, so {"a","b"}
            // gives "a,b" and an empty array gives "". Empty elements keep their slots:
            // {"a","","b"} gives "a,,b".
            for (int i = 0; i < ArrayString.Length; i++)
                result = result + ArrayString[i] + ",";
            if (result.Length > 0)
                result = result.Substring(0, result.Length - 1);
            return result;
        }

        /// <summary>
        /// Returns the name of a primary-key column of TableName as reported by INFORMATION_SCHEMA.
        /// For a composite key, ExecuteScalar yields only the column in the first returned row. A
        /// table with no primary key gives null rather than "". On any exception the result stays
        /// "" and ErrorNumber becomes 51109.
        /// </summary>
        public string DBGetAutoIncColumn(string TableName, SqlConnection DBConnection, int CommandTimeout)
        {
            string result = "";
            cleareErrorProps();
            try
            {
                using (SqlCommand command = new SqlCommand("SELECT COLUMN_NAME " +
                                                      " FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS AS C" +
                                                      " JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE AS K" +
                                                      " ON C.TABLE_NAME = K.TABLE_NAME" +
                                                      " AND C.CONSTRAINT_CATALOG = K.CONSTRAINT_CATALOG" +
                                                      " AND C.CONSTRAINT_SCHEMA = K.CONSTRAINT_SCHEMA" +
                                                      " AND C.CONSTRAINT_NAME = K.CONSTRAINT_NAME" +
                                                      " WHERE CONSTRAINT_TYPE='PRIMARY KEY' AND K.TABLE_NAME=@TableName", DBConnection))
                {
                    // The name is trimmed because the parameter is compared directly against
                    // TABLE_NAME, so padded input would match nothing.
                    command.Parameters.AddWithValue("@TableName", TableName.Trim());
                    command.CommandTimeout = CommandTimeout;
                    result = (string)command.ExecuteScalar();
                }
            }
            catch (Exception exp2)
            {
                ErrorDescription = exp2.Message;
                ErrorNumber = 51109;
            }
            return result;
        }

        /// <summary>
        /// This is the Compact Edition form; it reads INDEXES rows flagged PRIMARY_KEY = 1.
        /// Failures set ErrorNumber 51109 and store the query text in ErrorCommand. For a
        /// SqlCeException, the description is taken from its first error entry.
        /// </summary>
        public string DBGetAutoIncColumn(string TableName, SqlCeConnection DBCeConnection, int CommandTimeout)
        {
            cleareErrorProps();
            string DBClause = "SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.INDEXES WHERE PRIMARY_KEY = 1 AND TABLE_NAME = @TableName";
            string result = "";
            try
            {
                using (SqlCeCommand DBCommand = new SqlCeCommand(DBClause, DBCeConnection))
                {
                    DBCommand.Parameters.AddWithValue("@TableName", TableName.Trim());
                    result = (string)DBCommand.ExecuteScalar();
                }
            }
            catch (SqlCeException Er1)
            {
                ErrorNumber = 51109;
                ErrorDescription = Er1.Errors[0].Message;
                ErrorCommand = DBClause;
            }
            catch (Exception Er2)
            {
                ErrorNumber = 51109;
                ErrorDescription = Er2.Message;
                ErrorCommand = DBClause;
            }
            return result;
        }

        /// <summary>
        /// The Compact Edition connection is used when both are open. When neither is open nothing
        /// runs and true is returned, so true alone does not show that the tree was updated.
        /// </summary>
        public bool SetLeafAndLevelProperties(string TableName, string ID_FieldName, int ID_Value, int ParentID_Value, int PreviousParentID_Value, SqlCeConnection DBCeConnection, SqlCeTransaction oCeTrans, SqlConnection DBConnection, SqlTransaction oTrans, int CommandTimeout)
        {
            bool result = true;
            if (DBCeConnection != null && DBCeConnection.State == ConnectionState.Open)
                result = SetLeafAndLevelProperties(TableName, ID_FieldName, ID_Value, ParentID_Value, PreviousParentID_Value, DBCeConnection, oCeTrans, CommandTimeout);
            else if (DBConnection != null && DBConnection.State == ConnectionState.Open)
                result = SetLeafAndLevelProperties(TableName, ID_FieldName, ID_Value, ParentID_Value, PreviousParentID_Value, DBConnection, oTrans, CommandTimeout);
            return result;
        }

        /// <summary>
        /// Recomputes the Leaf flag for the node, its new parent and, if the parent changed, its
        /// former parent. It then sets the node's Level to the new parent's Level plus one, or 0
        /// when ParentAccountID is not positive, and passes the levels down the subtree. Example:
        /// node 7 moves from parent 3 to parent 5, whose Level is 2. If 3 has no children left it
        /// gets Leaf=1, 5 gets Leaf=0, 7 gets Level 3 and 7's children get Level 4.
        /// </summary>
        private bool SetLeafAndLevelProperties(string TableName, string ID_FieldName, int pID, int ParentAccountID, int PreviousParentID, SqlCeConnection DBCeConnection, SqlCeTransaction oCeTrans, int CommandTimeout)
        {
            string LeafAccountIDs = "";
            string UpdateLeafIDs = "";
            string NotLeafIDs = "";
            int ParentAccountLevel = 0;
            // IsAccountLeaf ignores ID 0, so a root-level parent adds nothing to either list. Its
            // return value is not needed here because the two lists carry the result.
            IsAccountLeaf(TableName, ID_FieldName, pID, ref LeafAccountIDs, ref NotLeafIDs, DBCeConnection, oCeTrans, CommandTimeout);
            IsAccountLeaf(TableName, ID_FieldName, ParentAccountID, ref LeafAccountIDs, ref NotLeafIDs, DBCeConnection, oCeTrans, CommandTimeout);
            // The former parent is checked only when the node moved, since it may just have lost
            // its last child.
            if (ParentAccountID != PreviousParentID)
            {
                IsAccountLeaf(TableName, ID_FieldName, PreviousParentID, ref LeafAccountIDs, ref NotLeafIDs, DBCeConnection, oCeTrans, CommandTimeout);
            }
            // Leaf is written in at most two batched statements, one per list, for example "UPDATE
            // T SET [Leaf] =1 WHERE ID IN (3,7)".
            UpdateLeafIDs = "UPDATE " + TableName + " SET [Leaf] ";
            if (LeafAccountIDs != "")
                RunSQLCommand(UpdateLeafIDs + "=1 WHERE " + ID_FieldName + " IN (" + LeafAccountIDs + ")", DBCeConnection, CommandTimeout, false, oCeTrans, 0, "", "", 0);
            if (NotLeafIDs != "")
                RunSQLCommand(UpdateLeafIDs + "=0 WHERE " + ID_FieldName + " IN (" + NotLeafIDs + ")", DBCeConnection, CommandTimeout, false, oCeTrans, 0, "", "", 0);

            // The parent's Level is read through the same transaction, so the value reflects
            // uncommitted changes made earlier in it.
            if (ParentAccountID > 0) ParentAccountLevel = GetIntValue(GetValue("SELECT Level FROM " + TableName + " WHERE " + ID_FieldName + " = " + ParentAccountID, DBCeConnection, CommandTimeout, oCeTrans)) + 1;

            RunSQLCommand("UPDATE " + TableName + " SET [Level] = " + ParentAccountLevel.ToString() + " WHERE " + ID_FieldName + "=" + pID, DBCeConnection, CommandTimeout, false, oCeTrans, 0, "", "", 0);
            // ParentAccountID goes in as FirstParentID. If the new parent turns up among the
            // node's descendants, which would form a loop, the descent fails with error 51237. The
            // Leaf and Level updates above have already run by then.
            return SetLevelToProgeny(TableName, ID_FieldName, pID, ParentAccountLevel, DBCeConnection, oCeTrans, CommandTimeout, ParentAccountID);
        }

        /// <summary>
        /// Sorts pID by whether any row names it as ParentID. A node with children is appended to
        /// IsNotLeaf and true is returned; otherwise it is appended to IsLeaf and false is
        /// returned. A list grows as "7", then "7,5".
        /// </summary>
        private bool IsAccountLeaf(string TableName, string ID_FieldName, int pID, ref string IsLeaf, ref string IsNotLeaf, SqlCeConnection DBCeConnection, SqlCeTransaction oCeTrans, int CommandTimeout)
        {
            if (pID == 0) return false;
            // The query yields "1" only when at least one child row exists. Any other GetValue
            // result leaves the node classed as a leaf.
            string AccountExist = GetValue("SELECT 1 FROM " + TableName + " WHERE [ParentID] =" + pID, DBCeConnection, CommandTimeout, oCeTrans);
            if ((AccountExist == "1"))
            {
                IsNotLeaf = IsNotLeaf + (IsNotLeaf == "" ? "" : ",") + pID.ToString();
                return true;
            }
            else
            {
                IsLeaf = IsLeaf + (IsLeaf == "" ? "" : ",") + pID.ToString();
                return false;
            }
        }

        /// <summary>
        /// Walks depth-first and sets every descendant of ParentID to its depth below ParentLevel:
        /// children get ParentLevel + 1, grandchildren ParentLevel + 2, and so on. FirstParentID is
        /// passed down unchanged as the ID that must not appear below the starting node. The walk
        /// returns false as soon as a recursive call fails, and the remaining siblings are not
        /// visited.
        /// </summary>
        private bool SetLevelToProgeny(string TableName, string ID_FieldName, int ParentID, int ParentLevel, SqlCeConnection DBCeConnection, SqlCeTransaction oCeTrans, int CommandTimeout, int FirstParentID)
        {
            string Child_pIDs = "";
            int NewLevel = ParentLevel + 1;
            int i;
            using (DataTable ProgenyDataTable = new DataTable())
            {
                FillDataTableFromDatabase("SELECT " + ID_FieldName + " FROM " + TableName + " WHERE [ParentID]=" + ParentID, ProgenyDataTable, DBCeConnection, CommandTimeout, oCeTrans);
                for (i = 0; i < ProgenyDataTable.Rows.Count; i++)
                {
                    // A child equal to FirstParentID means the new parent lies inside the moved
                    // node's subtree. The error is recorded and every level of the walk returns
                    // false.
                    if (ProgenyDataTable.Rows[i][0].ToString() == FirstParentID.ToString())
                    {
                        ErrorDescription = "<T>Parent detected in progeny.</T> ParentID [" + FirstParentID.ToString() + "]";
                        ErrorNumber = 51237;
                        return false;
                    }
                    Child_pIDs = Child_pIDs + ProgenyDataTable.Rows[i][0] + ",";
                    // Each child's subtree is finished before this level's single UPDATE runs, so
                    // deeper rows are written first.
                    if (!SetLevelToProgeny(TableName, ID_FieldName, int.Parse(ProgenyDataTable.Rows[i][0].ToString()), NewLevel,
                    DBCeConnection, oCeTrans, CommandTimeout, FirstParentID))
                        return false;
                }
                // Child_pIDs ends with a trailing comma, such as "8,9,", which is trimmed before
                // it goes into the IN list. No UPDATE is issued for a node without children.
                if (ProgenyDataTable.Rows.Count > 0)
                {
                    if (Child_pIDs.Length > 0)
                        Child_pIDs = Child_pIDs.Substring(0, Child_pIDs.Length - 1);
                    RunSQLCommand("UPDATE " + TableName + " SET [Level]=" + NewLevel + " WHERE " + ID_FieldName + " IN (" + Child_pIDs + ")", DBCeConnection, CommandTimeout, false, oCeTrans, 0, "", "", 0);
                }
            }
            return true;
        }

        /// <summary>
        /// This SqlConnection form runs the same Leaf, Level and descendant updates in the same
        /// order as the Compact Edition routine, through oTrans.
        /// </summary>
        private bool SetLeafAndLevelProperties(string TableName, string ID_FieldName, int pID, int ParentAccountID, int PreviousParentID, SqlConnection DBConnection, SqlTransaction oTrans, int CommandTimeout)
        {
            string LeafAccountIDs = "";
            string UpdateLeafIDs = "";
            string NotLeafIDs = "";
            int ParentAccountLevel = 0;
            IsAccountLeaf(TableName, ID_FieldName, pID, ref LeafAccountIDs, ref NotLeafIDs, DBConnection, oTrans, CommandTimeout);
            IsAccountLeaf(TableName, ID_FieldName, ParentAccountID, ref LeafAccountIDs, ref NotLeafIDs, DBConnection, oTrans, CommandTimeout);
            if (ParentAccountID != PreviousParentID)
            {
                IsAccountLeaf(TableName, ID_FieldName, PreviousParentID, ref LeafAccountIDs, ref NotLeafIDs, DBConnection, oTrans, CommandTimeout);
            }
            UpdateLeafIDs = "UPDATE " + TableName + " SET [Leaf] ";
            if (LeafAccountIDs != "")
                RunSQLCommand(UpdateLeafIDs + "=1 WHERE " + ID_FieldName + " IN (" + LeafAccountIDs + ")", DBConnection, CommandTimeout, false, oTrans, 0, "", "", 0);
            if (NotLeafIDs != "")
                RunSQLCommand(UpdateLeafIDs + "=0 WHERE " + ID_FieldName + " IN (" + NotLeafIDs + ")", DBConnection, CommandTimeout, false, oTrans, 0, "", "", 0);

            if (ParentAccountID > 0) ParentAccountLevel = GetIntValue(GetValue("SELECT Level FROM " + TableName + " WHERE " + ID_FieldName + " = " + ParentAccountID, DBConnection, CommandTimeout, oTrans)) + 1;

            RunSQLCommand("UPDATE " + TableName + " SET [Level] = " + ParentAccountLevel.ToString() + " WHERE  " + ID_FieldName + "=" + pID, DBConnection, CommandTimeout, false, oTrans, 0, "", "", 0);
            return SetLevelToProgeny(TableName, ID_FieldName, pID, ParentAccountLevel, DBConnection, oTrans, CommandTimeout, ParentAccountID);
        }

        private bool IsAccountLeaf(string TableName, string ID_FieldName, int pID, ref string IsLeaf, ref string IsNotLeaf, SqlConnection DBConnection, SqlTransaction oTrans, int CommandTimeout)
        {
            if (pID == 0) return false;
            // The IF EXISTS batch returns an explicit 1 or 0, so the node is a leaf exactly when
            // the result is not "1".
            string AccountExist = GetValue(" IF EXISTS(SELECT * FROM " + TableName + " WHERE [ParentID] =" + pID + " ) SELECT 1 ELSE SELECT 0", DBConnection, CommandTimeout, oTrans);
            if ((AccountExist == "1"))
            {
                IsNotLeaf = IsNotLeaf + (IsNotLeaf == "" ? "" : ",") + pID.ToString();
                return true;
            }
            else
            {
                IsLeaf = IsLeaf + (IsLeaf == "" ? "" : ",") + pID.ToString();
                return false;
            }
        }

        /// <summary>
        /// This is the same level walk and loop check as the Compact Edition version, run through
        /// DBConnection and oTrans.
        /// </summary>
        private bool SetLevelToProgeny(string TableName, string ID_FieldName, int ParentID, int ParentLevel, SqlConnection DBConnection, SqlTransaction oTrans, int CommandTimeout, int FirstParentID)
        {
            string Child_pIDs = "";
            int NewLevel = ParentLevel + 1;
            int i;
            using (DataTable ProgenyDataTable = new DataTable())
            {
                FillDataTableFromDatabase("SELECT " + ID_FieldName + " FROM " + TableName + " WHERE [ParentID]=" + ParentID, ProgenyDataTable, DBConnection, CommandTimeout, oTrans);
                for (i = 0; i < ProgenyDataTable.Rows.Count; i++)
                {
                    if (ProgenyDataTable.Rows[i][0].ToString() == FirstParentID.ToString())
                    {
                        ErrorDescription = "<T>Parent detected in progeny.</T> ParentID [" + FirstParentID.ToString() + "]";
                        ErrorNumber = 51237;
                        return false;
                    }
                    Child_pIDs = Child_pIDs + ProgenyDataTable.Rows[i][0] + ",";
                    if (!SetLevelToProgeny(TableName, ID_FieldName, int.Parse(ProgenyDataTable.Rows[i][0].ToString()), NewLevel, DBConnection, oTrans, CommandTimeout, FirstParentID))
                        return false;
                }
                if (ProgenyDataTable.Rows.Count > 0)
                {
                    if (Child_pIDs.Length > 0)
                        Child_pIDs = Child_pIDs.Substring(0, Child_pIDs.Length - 1);
                    RunSQLCommand("UPDATE " + TableName + " SET [Level]=" + NewLevel + " WHERE " + ID_FieldName + " IN (" + Child_pIDs + ")", DBConnection, CommandTimeout, false, oTrans, 0, "", "", 0);
                }
            }
            return true;
        }

        /// <summary>
        /// Copies each source column's value into the target row by column name. A failure, such as
        /// a column missing from the target, a read-only column, a rejected value or a bad row
        /// index, is swallowed by the empty catch for that column only. This overload and the next
        /// differ only in which table is passed by ref, and neither reassigns it.
        /// </summary>
        public void CopyDataTableRow(DataTable FromFatatable, int FromRow, ref DataTable Todatatable, int ToRow)
        {
            for (int i = 0; i < FromFatatable.Columns.Count; i++)
            {
                try { Todatatable.Rows[ToRow][FromFatatable.Columns[i].ColumnName] = FromFatatable.Rows[FromRow][FromFatatable.Columns[i].ColumnName]; }
                catch { }
            }
        }
        public void CopyDataTableRow(ref DataTable FromFatatable, int FromRow, DataTable Todatatable, int ToRow)
        {
            for (int i = 0; i < FromFatatable.Columns.Count; i++)
            {
                try { Todatatable.Rows[ToRow][FromFatatable.Columns[i].ColumnName] = FromFatatable.Rows[FromRow][FromFatatable.Columns[i].ColumnName]; }
                catch { }
            }
        }
        /// <summary>
        /// Values come from FromRow, but the list of columns comes from FromFatatable; columns that
        /// FromRow lacks are skipped.
        /// </summary>
        public void CopyDataTableRow(DataTable FromFatatable, DataRow FromRow, ref DataTable Todatatable, int ToRow)
        {
            for (int i = 0; i < FromFatatable.Columns.Count; i++)
            {
                try { Todatatable.Rows[ToRow][FromFatatable.Columns[i].ColumnName] = FromRow[FromFatatable.Columns[i].ColumnName]; }
                catch { }
            }
        }
        /// <summary>
        /// Writes straight into ToRow, found by column name, rather than through a row index of a
        /// target table.
        /// </summary>
        public void CopyDataTableRow(DataTable FromFatatable, int FromRow, DataRow ToRow)
        {
            for (int i = 0; i < FromFatatable.Columns.Count; i++)
            {
                try { ToRow[FromFatatable.Columns[i].ColumnName] = FromFatatable.Rows[FromRow][FromFatatable.Columns[i].ColumnName]; }
                catch { }
            }
        }
        /// <summary>
        /// Row-to-row form: the column names come from FromFatatable and are looked up by name on
        /// both rows.
        /// </summary>
        public void CopyDataTableRow(DataTable FromFatatable, DataRow FromRow, DataRow ToRow)
        {
            for (int i = 0; i < FromFatatable.Columns.Count; i++)
            {
                try { ToRow[FromFatatable.Columns[i].ColumnName] = FromRow[FromFatatable.Columns[i].ColumnName]; }
                catch { }
            }
        }
        /// <summary>
        /// Compact Edition is used when it is open, otherwise SqlConnection. With neither open,
        /// CombineParenIDs is left unchanged.
        /// </summary>
        public void GetProgenyParents(ref string CombineParenIDs, string TableName, string ID_FieldName, string ID_Value, SqlCeConnection DBCeConnection, SqlCeTransaction oCeTrans, SqlConnection DBConnection, SqlTransaction oTrans, int CommandTimeout)
        {
            if (DBCeConnection != null && DBCeConnection.State == ConnectionState.Open)
                GetProgenyParents(ref CombineParenIDs, TableName, ID_FieldName, ID_Value, DBCeConnection, oCeTrans, CommandTimeout);
            else if (DBConnection != null && DBConnection.State == ConnectionState.Open)
                GetProgenyParents(ref CombineParenIDs, TableName, ID_FieldName, ID_Value, DBConnection, oTrans, CommandTimeout);
        }
        /// <summary>
        /// Appends ID_Value, then every descendant whose [Leaf] is 0, depth-first in pre-order.
        /// Example: if 1 has non-leaf children 2 and 4, and 2 has non-leaf child 3, the call
        /// appends "1,2,3,4". Rows marked Leaf=1, and anything below them, are not visited.
        /// </summary>
        public void GetProgenyParents(ref string CombineParenIDs, string TableName, string ID_FieldName, string ID_Value, SqlConnection DBConnection, SqlTransaction oTrans, int CommandTimeout)
        {
            using (DataTable dt = new DataTable())
            {
                CombineParenIDs = CombineParenIDs + (CombineParenIDs == "" ? "" : ",") + ID_Value;
                // SQLIDValue turns a non-numeric ID into NULL in the query, but the raw ID_Value
                // text has still been appended above.
                FillDataTableFromDatabase("SELECT " + ID_FieldName + " FROM " + TableName + " WHERE [ParentID]=" + SQLIDValue(ID_Value) + " AND [Leaf]=0 ", dt, DBConnection, CommandTimeout, oTrans);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    GetProgenyParents(ref CombineParenIDs, TableName, ID_FieldName, dt.Rows[i][ID_FieldName].ToString(), DBConnection, oTrans, CommandTimeout);
                }
            }
        }
        /// <summary>
        /// This Compact Edition form gives the same order and output.
        /// </summary>
        public void GetProgenyParents(ref string CombineParenIDs, string TableName, string ID_FieldName, string ID_Value, SqlCeConnection DBCeConnection, SqlCeTransaction oCeTrans, int CommandTimeout)
        {
            using (DataTable dt = new DataTable())
            {
                CombineParenIDs = CombineParenIDs + (CombineParenIDs == "" ? "" : ",") + ID_Value;
                FillDataTableFromDatabase("SELECT " + ID_FieldName + " FROM " + TableName + " WHERE [ParentID]=" + SQLIDValue(ID_Value) + " AND [Leaf]=0 ", dt, DBCeConnection, CommandTimeout, oCeTrans);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    GetProgenyParents(ref CombineParenIDs, TableName, ID_FieldName, dt.Rows[i][ID_FieldName].ToString(), DBCeConnection, oCeTrans, CommandTimeout);
                }
            }
        }
        /// <summary>
        /// Returns true when IDForFindInProgeny equals ID_Value itself or any of its descendants.
        /// Each level is read with both connections passed to FillDataTableFromDatabase. Only rows
        /// whose Leaf is false are searched further, so the result depends on the Leaf flags being
        /// current.
        /// </summary>
        public bool ExistsIDInProgeny(int IDForFindInProgeny, string TableName, string ID_FieldName, int ID_Value, SqlCeConnection DBCeConnection, SqlCeTransaction oCeTrans, SqlConnection DBConnection, SqlTransaction oTrans, int CommandTimeout)
        {
            if (IDForFindInProgeny == ID_Value)
                return true;
            using (DataTable dt = new DataTable())
            {
                FillDataTableFromDatabase("SELECT " + ID_FieldName + ",[Leaf] FROM " + TableName + " WHERE [ParentID]=" + ID_Value, dt, DBCeConnection, DBConnection, CommandTimeout, oCeTrans, oTrans);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Children are compared before the search goes deeper, so a direct child match
                    // returns without further queries. int.Parse throws on a null or non-integer
                    // ID.
                    if (IDForFindInProgeny == int.Parse(dt.Rows[i][ID_FieldName].ToString()))
                        return true;
                    if (!GetBooleanValue(dt.Rows[i]["Leaf"].ToString()))
                        if (ExistsIDInProgeny(IDForFindInProgeny, TableName, ID_FieldName, GetIntValue(dt.Rows[i][ID_FieldName].ToString()), DBCeConnection, oCeTrans, DBConnection, oTrans, CommandTimeout))
                            return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike GetProgenyParents, the two checks are independent, so with both connections open
        /// the IDs are appended once per connection.
        /// </summary>
        public void GetProgeny(ref string CombinedIDs, string TableName, string ID_FieldName, string ID_Value, SqlCeConnection DBCeConnection, SqlCeTransaction oCeTrans, SqlConnection DBConnection, SqlTransaction oTrans, int CommandTimeout)
        {
            if (DBCeConnection != null && DBCeConnection.State == ConnectionState.Open)
                GetProgeny(ref CombinedIDs, TableName, ID_FieldName, ID_Value, DBCeConnection, oCeTrans, CommandTimeout);
            if (DBConnection != null && DBConnection.State == ConnectionState.Open)
                GetProgeny(ref CombinedIDs, TableName, ID_FieldName, ID_Value, DBConnection, oTrans, CommandTimeout);
        }
        /// <summary>
        /// Appends ID_Value and then all its descendants, in the order the rows are returned.
        /// Non-leaf children recurse and append themselves first; leaf children are appended
        /// directly. Example: 1 with non-leaf child 2, which has leaf child 3, and leaf child 5
        /// gives "1,2,3,5".
        /// </summary>
        public void GetProgeny(ref string CombinedIDs, string TableName, string ID_FieldName, string ID_Value, SqlConnection DBConnection, SqlTransaction oTrans, int CommandTimeout)
        {
            using (DataTable dt = new DataTable())
            {
                CombinedIDs = CombinedIDs + (CombinedIDs == "" ? "" : ",") + ID_Value;
                FillDataTableFromDatabase("SELECT " + ID_FieldName + ",[Leaf] FROM " + TableName + " WHERE [ParentID]=" + SQLIDValue(ID_Value), dt, DBConnection, CommandTimeout, oTrans);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Brackets are stripped because a selected [AccountID] comes back as a
                    // DataTable column named AccountID. The stripped names are also used in the
                    // deeper queries. The leaf branch's leading comma is sound because this call
                    // already appended ID_Value.
                    if (!GetBooleanValue(dt.Rows[i]["Leaf"].ToString()))
                        GetProgeny(ref CombinedIDs, TableName.Replace("[", "").Replace("]", ""), ID_FieldName.Replace("[", "").Replace("]", ""),
                            dt.Rows[i][ID_FieldName.Replace("[", "").Replace("]", "")].ToString(), DBConnection, oTrans, CommandTimeout);
                    else
                        CombinedIDs = CombinedIDs + "," + dt.Rows[i][ID_FieldName.Replace("[", "").Replace("]", "")].ToString();
                }
            }
        }
        /// <summary>
        /// This Compact Edition form gives the same output.
        /// </summary>
        public void GetProgeny(ref string CombinedIDs, string TableName, string ID_FieldName, string ID_Value, SqlCeConnection DBCeConnection, SqlCeTransaction oCeTrans, int CommandTimeout)
        {
            using (DataTable dt = new DataTable())
            {
                CombinedIDs = CombinedIDs + (CombinedIDs == "" ? "" : ",") + ID_Value;
                FillDataTableFromDatabase("SELECT " + ID_FieldName + ",[Leaf] FROM " + TableName + " WHERE [ParentID]=" + SQLIDValue(ID_Value), dt, DBCeConnection, CommandTimeout, oCeTrans);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (!GetBooleanValue(dt.Rows[i]["Leaf"].ToString()))
                        GetProgeny(ref CombinedIDs, TableName.Replace("[", "").Replace("]", ""), ID_FieldName.Replace("[", "").Replace("]", ""), dt.Rows[i][ID_FieldName.Replace("[", "").Replace("]", "")].ToString(), DBCeConnection, oCeTrans, CommandTimeout);
                    else
                        CombinedIDs = CombinedIDs + "," + dt.Rows[i][ID_FieldName.Replace("[", "").Replace("]", "")].ToString();
                }
            }
        }

        /// <summary>
        /// Appends ID_Value, then each ancestor up to the root, reading ParentID one row at a time.
        /// Example: 9 with parent 4, whose parent 1 has ParentID 0, appends "9,4,1".
        /// </summary>
        public void GetParentAncestryIDs(ref string CombinedIDs, string TableName, string ID_FieldName, string ID_Value, SqlCeConnection DBCeConnection, SqlCeTransaction oCeTrans, int CommandTimeout)
        {
            CombinedIDs = CombinedIDs + (CombinedIDs == "" ? "" : ",") + ID_Value;
            string ParentID = GetValue("ParentID", TableName, " WHERE " + ID_FieldName + "=" + SQLIDValue(ID_Value), DBCeConnection, CommandTimeout, oCeTrans);
            // A ParentID that reads as "" or "0" marks the top of the chain and ends the
            // recursion.
            if ((ParentID != "") && (ParentID != "0"))
            {
                GetParentAncestryIDs(ref CombinedIDs, TableName, ID_FieldName, ParentID, DBCeConnection, oCeTrans, CommandTimeout);
            }
        }

        /// <summary>
        /// This SqlConnection form gives the same output.
        /// </summary>
        public void GetParentAncestryIDs(ref string CombinedIDs, string TableName, string ID_FieldName, string ID_Value, SqlConnection DBConnection, SqlTransaction oTrans, int CommandTimeout)
        {
            CombinedIDs = CombinedIDs + (CombinedIDs == "" ? "" : ",") + ID_Value;
            string Parent = GetValue("ParentID", TableName, " WHERE " + ID_FieldName + "=" + SQLIDValue(ID_Value), DBConnection, CommandTimeout, oTrans);
            if ((Parent != "") && (Parent != "0"))
            {
                GetParentAncestryIDs(ref CombinedIDs, TableName, ID_FieldName, Parent, DBConnection, oTrans, CommandTimeout);
            }
        }

        /// <summary>
        /// The two branches run independently, so with both connections open each connection's
        /// ancestry is added.
        /// </summary>
        public void GetAncestryIDs(ref string CombinedIDs, string TableName, string ID_FieldName, string ID_Value, bool IncludeID_Value, SqlCeConnection DBCeConnection, SqlConnection DBConnection, int CommandTimeout, SqlCeTransaction oCeTrans, SqlTransaction oTrans)
        {
            if (DBCeConnection != null && DBCeConnection.State == ConnectionState.Open)
                GetAncestryIDs(ref CombinedIDs, TableName, ID_FieldName, ID_Value, DBCeConnection, oCeTrans, CommandTimeout, IncludeID_Value);
            if (DBConnection != null && DBConnection.State == ConnectionState.Open)
                GetAncestryIDs(ref CombinedIDs, TableName, ID_FieldName, ID_Value, DBConnection, oTrans, CommandTimeout, IncludeID_Value);
        }

        /// <summary>
        /// Unlike GetParentAncestryIDs, the starting ID is included only when IncludeID_Value is
        /// true, and then it replaces whatever CombinedIDs held instead of being appended. Example:
        /// 9 with parent 4 and grandparent 1 gives "9,4,1" when included, and otherwise appends
        /// "4,1" to the existing text. Recursive calls use the default false, so only the top call
        /// can reset the string.
        /// </summary>
        public void GetAncestryIDs(ref string CombinedIDs, string TableName, string ID_FieldName, string ID_Value, SqlCeConnection DBCeConnection, SqlCeTransaction oCeTrans, int CommandTimeout, bool IncludeID_Value = false)
        {
            if (IncludeID_Value)
                CombinedIDs = ID_Value;
            string ParentID = GetValue("ParentID", TableName, " WHERE " + ID_FieldName + "=" + SQLIDValue(ID_Value), DBCeConnection, CommandTimeout, oCeTrans);
            if ((ParentID != "") && (ParentID != "0"))
            {
                CombinedIDs = CombinedIDs + (CombinedIDs == "" ? "" : ",") + ParentID;
                GetAncestryIDs(ref CombinedIDs, TableName, ID_FieldName, ParentID, DBCeConnection, oCeTrans, CommandTimeout);
            }
        }
    }
}

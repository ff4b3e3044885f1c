/*
 * Keeps key/value settings in the OA_SystemOptions table as a two-level tree: a section row (Level
 * 0, ParentID 0) whose id becomes the ParentID of its key rows (Level 1), optionally per user.
 * GetSetting reads a value and, when the row is missing, writes the default through SetSetting.
 * The dispatching overload prefers an open SQL Server Compact connection over the SQL Server one.
 * The DB_* transaction helpers work in pairs: the overloads taking IsExternalTransaction start a
 * transaction only when the caller has none, and commit or roll back only the one they started.
 * The remaining helpers reorder hierarchical DataTables, escape LIKE filters, build SQL literals
 * and merge rows between DataTables.
 */
using System;
using System.Net.Mail;
using System.Data;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using System.Data.SqlClient;
using System.Data.Common;
using System.Data.SqlServerCe;
using GalmeBex.Properties;
using System.Globalization;

namespace GalmeBex
{
    /// <summary>
    /// The explicit numbers are what COM clients see, because the enum is marked ComVisible;
    /// renumbering or reordering members changes those values.
    /// </summary>
    [ComVisible(true)]
    public enum SplitPeiodTypeENUM
    {
        None=0,
        Year=1,
        Quarter=2,
        Month=3,
        TenDay=4,                        
        Week=5,
        FiveDay=6,
        Day=7
    
    }

 public enum PrimeCostChangingReasonENUM 
{
	ResetPrimeCostReason_None = 0,
	ResetPrimeCostReason_DocumentDate = 1,
	  ResetPrimeCostReason_Currrency = 2,
ResetPrimeCostReason_CostCentre = 3
}

 public enum SalePriceChangingReasonENUM 
{
	ResetSalePriceReason_None = 0,
	ResetSalePriceReason_SalePriceType = 1,
	ResetSalePriceReason_Currrency = 2,
ResetSalePriceReason_CurrrencyRate = 3,
	ResetSalePriceReason_CostCentre = 4,
ResetSalePriceReason_SellerVATType = 5,
	ResetSalePriceReason_BuyerOrReceiver = 6,
ResetSalePriceReason_BuyerVATType = 7,
	ResetSalePriceReason_NoBuyerGetCostCentrePrice = 8
}

 public enum LicenseCurrencyTypeENUM
{
	LicenseTypeENUM_SingleCurrency = 0,
	LicenseTypeENUM_MultyCurrency = 1,
	LicenseTypeENUM_DualRegisterCurrency = 2
}

public partial class DORVOTRO_Tools
{
    /// <summary>
    /// Writes Value under SectionName/KeyName for one user, with 0 meaning no user. It creates the
    /// section row first if needed, then updates the key row's ValueString or inserts the row at
    /// Level 1. It works inside oTrans when one is given. Failures of its INSERT and UPDATE
    /// commands are caught and ignored, so the caller gets no signal that nothing was written.
    /// </summary>
    public void SetSetting(string SectionName, string KeyName, string Value, int OA_UsersID, SqlConnection DBConnection, SqlTransaction oTrans, int CommandTimeout)
    {
        string SectionID = ""; 
        int ParentID = 0;
        // Only the empty string maps to the default section; a null SectionName is not replaced
        // here, and the ?? below treats it as an empty name.
        if (SectionName == "")
        {
            SectionName = "CurrentSettings";
        }
        // Quotes are doubled because these names are pasted into the WHERE text passed to
        // GetValue; the INSERT and UPDATE below pass the raw names as parameters instead.
        string SafeSectionName = (SectionName ?? "").Replace("'", "''");
        string SafeKeyName = (KeyName ?? "").Replace("'", "''");
        SectionID = GetValue("[OA_SystemOptionsID]", "[OA_SystemOptions]", "[SectionName] = '" + SafeSectionName + "'", DBConnection, CommandTimeout, oTrans);
        if (SectionID != "" && int.Parse(SectionID) > 0)
        {
            ParentID = int.Parse(SectionID);
        }
        else
        {
            // New section rows sit at the top of the tree, with ParentID 0 and Level 0.
            SqlCommand oSqlCommand = new SqlCommand("INSERT INTO [OA_SystemOptions] (SectionName,ParentID,Level) VALUES (@SectionName,'0','0')", DBConnection);
            oSqlCommand.Parameters.AddWithValue("@SectionName", SectionName ?? "");
            try
            {
                oSqlCommand.CommandTimeout = CommandTimeout;
                if (oTrans != null)
                    oSqlCommand.Transaction = oTrans;
                oSqlCommand.ExecuteNonQuery();
                // Re-reads the id so the key row can point at the section just inserted; if the
                // insert or the re-read throws, the method returns without writing the key.
                SectionID = GetValue("[OA_SystemOptionsID]", "[OA_SystemOptions]", "[SectionName] = '" + SafeSectionName + "'", DBConnection, CommandTimeout, oTrans);

                ParentID = int.Parse(SectionID);
            }
            catch (Exception)
            {
                return;
            }
        }
        // With OA_UsersID 0 the lookup matches only key rows whose OA_UsersID is NULL or 0.
        SectionID = GetValue("[OA_SystemOptionsID]", "[OA_SystemOptions]", "ParentID=" + ParentID + " AND KeyName = '" + SafeKeyName + (OA_UsersID != 0 ? "' AND OA_UsersID=" + OA_UsersID.ToString() : "' AND ISNULL(OA_UsersID,0)=0"), DBConnection, CommandTimeout, oTrans);
        // An existing row for this section, key and user is updated in place, so repeated calls do
        // not add duplicate rows.
        if (SectionID != "" && int.Parse(SectionID) > 0)
        {
            SqlCommand oSqlCommand;
            oSqlCommand = new SqlCommand("UPDATE [OA_SystemOptions] SET ValueString=@Value WHERE OA_SystemOptionsID=" + SectionID, DBConnection);
            oSqlCommand.Parameters.AddWithValue("@Value", Value);
            try
            {
                oSqlCommand.CommandTimeout = CommandTimeout;
                if (oTrans != null)
                    oSqlCommand.Transaction = oTrans;

                oSqlCommand.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }
        }
        else
        {
            SqlCommand oSqlCommand;
            // OA_UsersID is stored as given, so user 0 is written as 0 rather than NULL; the
            // lookup above treats both the same.
            oSqlCommand = new SqlCommand("INSERT INTO [OA_SystemOptions] (KeyName,ParentID,OA_UsersID,Level,ValueString) VALUES (@KeyName," + ParentID.ToString() + "," + OA_UsersID.ToString() + ",1,@Value)", DBConnection);
            oSqlCommand.Parameters.AddWithValue("@KeyName", KeyName ?? "");
            oSqlCommand.Parameters.AddWithValue("@Value", Value);
            try
            {
                oSqlCommand.CommandTimeout = CommandTimeout;
                if (oTrans != null)
                    oSqlCommand.Transaction = oTrans;

                oSqlCommand.ExecuteNonQuery();
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Picks the backend by connection state: an open SqlCeConnection wins even when DBConnection
    /// is also open. With neither connection open it returns an empty string, not DefaultValue, and
    /// creates nothing.
    /// </summary>
    public string GetSetting(string SectionName, string KeyName, int OA_UsersID, string DefaultValue, SqlCeConnection DBCeConnection, SqlConnection DBConnection, int CommandTimeout, SqlCeTransaction oCeTrans, SqlTransaction oTrans, bool CreateSettingIfNotExists = true)
    {
        if ((DBCeConnection != null && DBCeConnection.State == System.Data.ConnectionState.Open))
            return GetSetting(SectionName, KeyName, OA_UsersID, DefaultValue, DBCeConnection, CommandTimeout, oCeTrans, CreateSettingIfNotExists);


        else if ((DBConnection != null && DBConnection.State == System.Data.ConnectionState.Open))
            return GetSetting(SectionName, KeyName, OA_UsersID, DefaultValue, DBConnection, CommandTimeout, oTrans, CreateSettingIfNotExists);
        return "";
    }


    /// <summary>
    /// Reads in two steps on SQL Server Compact: first the section id, then the key row under it.
    /// If either lookup finds no row, ExecuteScalar returns null and ToString throws. Control then
    /// falls through, creates the key with DefaultValue when CreateSettingIfNotExists is set, and
    /// returns DefaultValue.
    /// </summary>
    public string GetSetting(string SectionName, string KeyName, int OA_UsersID, string DefaultValue, SqlCeConnection DBCeConnection, int CommandTimeout, SqlCeTransaction oCeTrans, bool CreateSettingIfNotExists = true)
    {
        int SectionID = 0;
        bool SetSettingIfNotExists = false;
        SqlCeCommand oCeComm;
        oCeComm = new SqlCeCommand("SELECT OA_SystemOptionsID FROM OA_SystemOptions WHERE SectionName = @SectionName", DBCeConnection);
        oCeComm.Parameters.AddWithValue("@SectionName", SectionName ?? "");
        string value;
        try
        {
            if (oCeTrans != null)
                oCeComm.Transaction = oCeTrans;
            value = oCeComm.ExecuteScalar().ToString();
            SectionID = int.Parse(value);
            // Set only when the section lookup succeeded; it gates the key lookup below.
            SetSettingIfNotExists = true;

        }
        catch (Exception ex)
        {

        }

        if (SetSettingIfNotExists)
        {
            string result = DefaultValue;

            // The user filter mirrors SetSetting: user 0 matches rows with NULL or 0, and any
            // other id matches exactly.
            oCeComm = new SqlCeCommand("SELECT ValueString FROM [OA_SystemOptions]  WHERE ParentID = " + SectionID.ToString() + "  AND KeyName = @KeyName" + (OA_UsersID != 0 ? " AND (OA_UsersID)=" + OA_UsersID.ToString() : " AND (OA_UsersID IS NULL OR OA_UsersID=0)"), DBCeConnection);
            oCeComm.Parameters.AddWithValue("@KeyName", KeyName ?? "");
            try
            {
                if (oCeTrans != null)
                    oCeComm.Transaction = oCeTrans;
                // A NULL ValueString comes back as DBNull, whose ToString is empty, so an empty
                // string is returned rather than the default.
                value = oCeComm.ExecuteScalar().ToString();

                result = value;
                return result;
            }
            catch (Exception ex)
            {
            }
        }

        if (CreateSettingIfNotExists)
            SetSetting(SectionName, KeyName, DefaultValue, OA_UsersID, DBCeConnection, oCeTrans, CommandTimeout);
        return DefaultValue;
    }


    /// <summary>
    /// Finds the value with one query that resolves the section id in a subquery. A missing row
    /// makes ExecuteScalar return null, so ToString throws. The catch then writes DefaultValue
    /// through SetSetting, which also creates the section when needed, and result stays
    /// DefaultValue. Any other failure takes the same path.
    /// </summary>
    public string GetSetting(string SectionName, string KeyName, int OA_UsersID, string DefaultValue, SqlConnection DBConnection, int CommandTimeout, SqlTransaction oTrans, bool CreateSettingIfNotExists = true)
    {
        string result = DefaultValue;

        SqlCommand oSqlComm;
        oSqlComm = new SqlCommand("SELECT ValueString FROM [OA_SystemOptions] WHERE ParentID IN (SELECT OA_SystemOptionsID FROM OA_SystemOptions WHERE SectionName = @SectionName) AND KeyName = @KeyName" + (OA_UsersID != 0 ? " AND ISNULL(OA_UsersID,0)=" + OA_UsersID.ToString() : " AND ISNULL(OA_UsersID,0)=0"), DBConnection);
        oSqlComm.Parameters.AddWithValue("@SectionName", SectionName ?? "");
        oSqlComm.Parameters.AddWithValue("@KeyName", KeyName ?? "");
        try
        {

            oSqlComm.CommandTimeout = CommandTimeout;
            if (oTrans != null)
                oSqlComm.Transaction = oTrans;
            result = oSqlComm.ExecuteScalar().ToString();

        }
        catch (Exception ex)
        {
            if (CreateSettingIfNotExists)
                SetSetting(SectionName, KeyName, DefaultValue, OA_UsersID, DBConnection, oTrans, CommandTimeout);

        }

        return result;
    }

    /// <summary>
    /// Returns the rows reordered so that each row is followed by its descendants, depth first.
    /// Rows are visited in ascending Level, and each one pulls in its children by ParentID. For
    /// example, a Level-0 row 1 with child 2 and grandchild 5 comes out as 1, 2, 5 even when the
    /// source lists 5 first. The table needs Level and ParentID columns; without Level, the source
    /// table itself is returned unchanged.
    /// </summary>
    public DataTable ConstructTree(DataTable SourceDatatable, string ID_FieldName)
    {
        DataTable ConstructedDataTable = SourceDatatable.Copy();
        DataTable ResutDataTable = SourceDatatable.Clone();
        if (!CheckColumnExistanceInDataTable(SourceDatatable, "Level"))
            return SourceDatatable;
        // Sorting by Level means a parent is visited before its descendants, so each child gets
        // placed under its parent instead of being emitted on its own.
        ConstructedDataTable.DefaultView.Sort = "[Level]";
        ConstructedDataTable = ConstructedDataTable.DefaultView.ToTable();

        for (int i = 0; i < ConstructedDataTable.Rows.Count; i++)
        {
            CopyRow(ref ConstructedDataTable, ConstructedDataTable.Rows[i], ref ResutDataTable, ID_FieldName, ConstructedDataTable.Rows[i][ID_FieldName].ToString());
        }


        return ResutDataTable;
    }

    /// <summary>
    /// Imports one row, then recurses into the rows whose ParentID equals its id. A row that
    /// FindInDataTable reports at a position above 0 in the result is skipped, which keeps rows
    /// already placed under an earlier parent from being imported again.
    /// </summary>
    private void CopyRow(ref DataTable SourceDatatabelCopy, DataRow SourceDatatabelCopyRow, ref DataTable ResutDataTable, string IDFieldName, string IDValue)
    {
        if (FindInDataTable(ResutDataTable, IDFieldName, IDValue, 0, false) > 0)
            return;
        ResutDataTable.ImportRow(SourceDatatabelCopyRow);
        // IDValue goes into the filter unquoted, so this works as written for numeric ids.
        DataRow[] NodeChildren = SourceDatatabelCopy.Select("ParentID=" + IDValue);
        foreach (DataRow Child in NodeChildren)
        {
            CopyRow(ref SourceDatatabelCopy, Child, ref ResutDataTable, IDFieldName, Child[IDFieldName].ToString());
        }
    }

    public DateTime SystemIssueDate
    {
        get
        {
            return HASP_Tools.lSystemIssueDate;
        }
    }
    public struct SaveDataToDatabasestruct
    {
        public string TableName;
        public string ID_FieldName;
        public string ORDERBY_String;
        public string WHERE_String;
        public string GROUPBY_String;
        public bool TableIsNotForUpdate;
        public string SQL_SELECT_String;
        public int SELECT_TOP_RecordsCount;
        public bool SaveRecordLog;
        public string PermissionWHERE_String;
        public string ViewForPermission;
        public bool OnlyCheckPermissions;
    }
    /// <summary>
    /// True only when the EnableProgramming registry value exactly equals the fixed literal below;
    /// any other value, including an empty one, gives false.
    /// </summary>
    public bool EnableProgramming
    {
        get
        {
            string FLExtraVersionValue = GetRegistry("EnableProgramming","", false);

            if (FLExtraVersionValue == "ENABLE_PROGRAMMING_PASSPHRASE")
                return true;

            return false;
        }
    }

    /// <summary>
    /// Reuses a transaction the caller already holds for the chosen backend and reports
    /// IsExternalTransaction as true; otherwise it starts one and reports false. Pass the same flag
    /// to DB_CommitTransaction or DB_RollbackTransaction so that only a transaction started here
    /// gets ended, leaving an outer caller's transaction open.
    /// </summary>
    public void DB_BeginTransaction(ref bool IsExternalTransaction, bool isDBCompactEdition, SqlCeConnection DBCeConnection, SqlConnection DBConnection, ref SqlCeTransaction oCeTrans, ref SqlTransaction oTrans, int CommandTimeout)
    {
        IsExternalTransaction = true;
        if ((isDBCompactEdition))
        {
            if (oCeTrans == null)
            {
                IsExternalTransaction = false;
                DB_BeginTransaction(isDBCompactEdition, DBCeConnection, DBConnection, ref oCeTrans, ref oTrans, CommandTimeout);
            }
        }
        else
        {
                if (oTrans == null)
                {
                    IsExternalTransaction = false;
                    DB_BeginTransaction(isDBCompactEdition, DBCeConnection, DBConnection, ref oCeTrans, ref oTrans, CommandTimeout);
                }
        }
    }

    /// <summary>
    /// Always starts a new transaction on the selected backend's connection and overwrites that
    /// ref; the other ref is left as it was.
    /// </summary>
    public void DB_BeginTransaction(bool isDBCompactEdition, SqlCeConnection DBCeConnection, SqlConnection DBConnection, ref SqlCeTransaction oCeTrans, ref SqlTransaction oTrans, int CommandTimeout)
    {


        if (isDBCompactEdition)
            oCeTrans = DBCeConnection.BeginTransaction();
        if (!isDBCompactEdition)
            oTrans = DBConnection.BeginTransaction();
    }

    public void DB_RollbackTransaction(bool IsExternalTransaction, bool isDBCompactEdition, ref SqlCeTransaction oCeTrans, ref SqlTransaction oTrans)
    {
        if (!IsExternalTransaction)
        {
            DB_RollbackTransaction(isDBCompactEdition, ref oCeTrans, ref oTrans);
        }
    }

    /// <summary>
    /// Rolls back the selected backend's transaction, then clears both refs so later calls see no
    /// active transaction.
    /// </summary>
    public void DB_RollbackTransaction(bool isDBCompactEdition, ref SqlCeTransaction oCeTrans, ref SqlTransaction oTrans)
    {
        if (isDBCompactEdition)
            oCeTrans.Rollback();
        if (!isDBCompactEdition)
            oTrans.Rollback();
        oCeTrans = null;
        oTrans = null;
    }
    public void DB_CommitTransaction(bool IsExternalTransaction, bool isDBCompactEdition, ref SqlCeTransaction oCeTrans, ref SqlTransaction oTrans)
    {
        if (!IsExternalTransaction)
        {
            DB_CommitTransaction(isDBCompactEdition, ref oCeTrans, ref oTrans);
        }
    }
    /// <summary>
    /// Commits whichever backend transaction is present, then clears both refs. If the SQL Server
    /// commit throws, the refs are cleared before the exception is rethrown, so the caller no
    /// longer holds the failed transaction.
    /// </summary>
    public void DB_CommitTransaction(bool isDBCompactEdition, ref SqlCeTransaction oCeTrans, ref SqlTransaction oTrans)
    {
        if ((isDBCompactEdition && oCeTrans != null))
            oCeTrans.Commit();
        if ((!isDBCompactEdition && oTrans != null))
            try
            {
                oTrans.Commit();
            }
            catch (Exception)
            {
                oCeTrans = null;
                oTrans = null;
                throw;
            }
        oCeTrans = null;
        oTrans = null;
    }

    public DPCCstruct DPCC
    {
        get { return _DPCC; }
        set { _DPCC = value; }
    }

    /// <summary>
    /// Prepares a value for a T-SQL LIKE pattern. Quotes are doubled for the string literal, and
    /// each of % _ [ ] ^ gets a ╚ prefix, so they match literally only in a LIKE that declares ╚ as
    /// its ESCAPE character. For example, 50%_off becomes 50╚%╚_off.
    /// </summary>
    public string CorrectForTSQLLike(string filterValue)
    {
        string resultString;

        resultString = filterValue.Replace("'", "''");

        resultString = resultString.Replace("%", "╚%");
        resultString = resultString.Replace("_", "╚_");
        resultString = resultString.Replace("[", "╚[");
        resultString = resultString.Replace("]", "╚]");
        resultString = resultString.Replace("^", "╚^");
        return resultString;
    }

    /// <summary>
    /// Escapes a value for a DataTable LIKE expression, where brackets wrap a literal character.
    /// Existing [ and ] are first swapped for placeholders so the brackets added around % are not
    /// escaped again, then restored as [[] and []]. For example, a[b]% becomes a[[]b[]][%]. A plain
    /// * stays a wildcard; only U+200B followed by * is rewritten.
    /// </summary>
    public string CorrectForDatatableLike(string filterValue)
    {
        string replacementString1 = "~~LeftBracket~~";
        string replacementString2 = "~~RightBracket~~";
        filterValue = filterValue.Replace("[", replacementString1).Replace("]", replacementString2).Replace("\u200B*", "[*\u200B]").Replace("%", "[%]").Replace("'", "''");
        filterValue = filterValue.Replace(replacementString1, "[[]").Replace(replacementString2, "[]]");

        return filterValue;
    }
    /// <summary>
    /// Turns the first row's value in columnName into SQL literal text chosen by the column's type.
    /// Numbers go through SQLNumber, dates through SQLDateTime and booleans through SQLBoolean;
    /// other values become a trimmed quoted string with doubled quotes. A byte[] column, or a
    /// column not in the table, yields the DEFAULT keyword. Only Rows[0] is read, so the table
    /// needs at least one row.
    /// </summary>
    private string GetFieldValueByColumnType(DataTable SourceDataTable, string columnName)
    {
        DataColumn SourceDataColumn = SourceDataTable.Columns[columnName];
        if (SourceDataColumn != null)
        {
            if (SourceDataColumn.DataType == typeof(short) || SourceDataColumn.DataType == typeof(int) || SourceDataColumn.DataType == typeof(long) || SourceDataColumn.DataType == typeof(UInt16) || SourceDataColumn.DataType == typeof(UInt32) || SourceDataColumn.DataType == typeof(UInt64) || SourceDataColumn.DataType == typeof(System.SByte) || SourceDataColumn.DataType == typeof(System.Byte) || SourceDataColumn.DataType == typeof(System.SByte) || SourceDataColumn.DataType == typeof(float) || SourceDataColumn.DataType == typeof(decimal) || SourceDataColumn.DataType == typeof(double))
                return SQLNumber(SourceDataTable.Rows[0][columnName].ToString());
            else if (SourceDataColumn.DataType == typeof(System.DateTime))
                return SQLDateTime(GetDateTimeValue((DateTime)SourceDataTable.Rows[0][columnName], true), true);
            else if (SourceDataColumn.DataType == typeof(System.Boolean))
                return SQLBoolean(GetBooleanValue(SourceDataTable.Rows[0][columnName].ToString()));
            else if (SourceDataColumn.DataType == typeof(System.Byte[]))
                return "DEFAULT";
            else
                return "'" + SourceDataTable.Rows[0][columnName].ToString().Trim().Replace("'", "''") + "'";
        }
        else
            return "DEFAULT";
    }

    /// <summary>
    /// Parses with NumberStyles.Any and the invariant culture, so 1,234.5 and -3e2 count as
    /// numeric; null becomes an empty string and gives false.
    /// </summary>
    public bool IsNumeric(object Expression)
    {
        double retNum;
        bool isNum = System.Double.TryParse(System.Convert.ToString(Expression), System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out retNum);

        return isNum;
    }



    /// <summary>
    /// Merges the listed fields from each source row into DataTableTo. A source row with id 0, or
    /// any row when InsertImportedRecords is set, is appended unless all its listed fields are
    /// blank or an identical row already exists. Otherwise a nonzero id updates the target row with
    /// that id, or deletes that row when the source fields are all blank.
    /// </summary>
    public void ImportDataTable(DataRow[] DataRowsFrom, DataTable DataTableTo, string IDFieldName, bool InsertImportedRecords, string pFieldsForUpdate)
    {

        string FieldsForUpdate = pFieldsForUpdate;
        // Field names are used exactly as split on commas, surrounding spaces included.
        string[] FieldsForUpdateList = FieldsForUpdate.Split(',');

        for (int i = 0; i < DataRowsFrom.Length; i++)
        {
            int FieldIndex = 0;
            int SOpertaionNo = GetIntValue(DataRowsFrom[i][IDFieldName].ToString());
            if (SOpertaionNo == 0 || InsertImportedRecords)
            {
                if (IsFieldValuesEmpty(DataRowsFrom[i], FieldsForUpdateList))
                    continue;
                if (IsFieldValuesExists(DataRowsFrom[i], FieldsForUpdateList, DataTableTo))
                    continue;
                DataTableTo.Rows.Add();
                FieldIndex = DataTableTo.Rows.Count - 1;
            }
            else
            {
                // If no target row has this id, FieldIndex is -1 and each assignment below fails
                // inside its try, so the source row is dropped without an error.
                FieldIndex = FindInDataTable(DataTableTo, IDFieldName, SOpertaionNo.ToString(), 0, false);
                if (FieldIndex != -1)
                {
                    if (IsFieldValuesEmpty(DataRowsFrom[i], FieldsForUpdateList))
                    {
                        DataTableTo.Rows[FieldIndex].Delete();
                        continue;
                    }
                }
            }


            foreach (string FieldName in FieldsForUpdateList)
            {
                try
                {
                    // A field missing from either table skips only that field; the rest of the row
                    // is still copied.
                    DataTableTo.Rows[FieldIndex][FieldName] = DataRowsFrom[i][FieldName];
                }
                catch (Exception ex)
                {
                }
            }
        }
        // Deleted rows are removed here and every row becomes Unchanged, so the table carries no
        // pending changes from this merge afterwards.
        DataTableTo.AcceptChanges();

    }
    /// <summary>
    /// Returns true as soon as one non-deleted target row matches the source row on every listed
    /// field, comparing the GetStringValue of each. A field that throws, such as a missing column,
    /// does not break the match. An empty target table gives false.
    /// </summary>
    private bool IsFieldValuesExists(DataRow DataRowsFrom, string[] FieldsForUpdate, DataTable DataTableTo)
    {
        foreach (DataRow CheckDataRow in DataTableTo.Rows)
        {
            if (CheckDataRow.RowState != DataRowState.Deleted)
            {
                bool EquFlag = true;
                foreach (string FieldName in FieldsForUpdate)
                {
                    try
                    {
                        if (GetStringValue(DataRowsFrom[FieldName].ToString()) != GetStringValue(CheckDataRow[FieldName].ToString()))
                        {
                            EquFlag = false;
                            break;

                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
                if (EquFlag)
                    return true;

            }
        }
        return false;
    }
    /// <summary>
    /// True when every listed field is blank by GetStringValue or cannot be read at all.
    /// </summary>
    private bool IsFieldValuesEmpty(DataRow DataRowsFrom, string[] FieldsForUpdate)
    {
        foreach (string FieldName in FieldsForUpdate)
        {
            try
            {
                if (GetStringValue(DataRowsFrom[FieldName].ToString()) != "")
                    return false;

            }
            catch (Exception ex)
            {
            }
        }
        return true;
    }
}

/// <summary>
/// Carries the tables and an integer action code to handlers; Cancel is writable so a handler can
/// set it on the same object the raiser passed in.
/// </summary>
public class BeforeUpdateDataBaseArgs : EventArgs
{
    public BeforeUpdateDataBaseArgs(bool Cancel, int UpdateAction, DataTable[] LDataTable)
    {
        _cancel = Cancel;
        _UpdateAction = UpdateAction;
        _LDataTable = LDataTable;
    }

    bool _cancel;
    public bool Cancel
    {
        get { return _cancel; }
        set { _cancel = value; }
    }
    int _UpdateAction;
    public int UpdateAction
    {
        get { return _UpdateAction; }
        set { _UpdateAction = value; }
    }
    private DataTable[] _LDataTable;
    public DataTable[] LDataTable
    {
        get { return _LDataTable; }
        set { _LDataTable = value; }
    }
}

public enum ActionTypeENUM
{
    ActionType_Addnew,
    ActionType_Update,
    ActionType_Delete
}
public delegate void BeforeUpdateDataBaseEventHandler(object sender, BeforeUpdateDataBaseArgs e);
}

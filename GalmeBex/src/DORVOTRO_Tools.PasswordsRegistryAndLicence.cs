/*
 * Holds shared helpers that work against whichever database connection is open, plus a reversible
 * password encoding and thin wrappers over the registry and HASP_Tools. Paired helpers take both a
 * SqlCeConnection and a SqlConnection and use the Compact one when it is open, falling back to SQL
 * Server; when neither is open they do nothing or return a default. Failures rarely throw: they
 * are recorded in the ErrorNumber, ErrorDescription and ErrorCommand fields and reported as false,
 * null or an empty table. EncreptPassword turns a string into UTF-16 bytes and hands them to
 * EncreptBytes; DecreptPassword reverses this through DecreptBytes, so the two byte layouts must
 * stay in step.
 */
using System;
using System.Text;
using Microsoft.Win32;
using System.Data.SqlServerCe;
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace GalmeBex
{
    public partial class DORVOTRO_Tools
    {
        #region Common Procedures

        /// <summary>
        /// Walks up a parent chain one row at a time, appending each ParentID to CombinedIDs as a
        /// comma list. For example, with rows 7→3, 3→1 and 1→0 and IncludeID_Value true, starting
        /// at 7 gives "7,3,1". When IncludeID_Value is false, CombinedIDs is not reset, so new IDs
        /// are appended to what the caller passed in.
        /// </summary>
        public void GetAncestryIDs(ref string CombinedIDs,
                                String TableName, String ID_FieldName, string ID_Value,
                                SqlConnection DBConnection, SqlTransaction oTrans, int CommandTimeout, bool IncludeID_Value = false)
        {
            
            // Only the top-level call can seed the list with the starting ID; every recursive call
            // passes false so the ID is not written twice.
            if (IncludeID_Value == true)
            {
                CombinedIDs = ID_Value;
            }
            
            // ID_Value is pasted straight into the WHERE clause, so it must already be a valid SQL
            // literal for that column.
            string ParentID = GetValue("ParentID", TableName, " WHERE " + ID_FieldName + "=" + ID_Value, DBConnection, CommandTimeout, oTrans);

            // The walk stops at an empty or "0" ParentID; it relies on the chain reaching such a
            // row to end the recursion.
            if ((ParentID != "") && (ParentID != "0"))
            {
                CombinedIDs += (CombinedIDs == "" ? "" : ",") + ParentID;
                GetAncestryIDs(ref CombinedIDs, TableName, ID_FieldName, ParentID, DBConnection, oTrans, CommandTimeout, false);
            }
        }

        /// <summary>
        /// Returns the position of the first column whose name matches exactly and
        /// case-sensitively, or -1 when none does.
        /// </summary>
        public int GetColumnIndexInDatatable(DataTable pDataTable, string ColumnName)
        {
            for (int i = 0; i < pDataTable.Columns.Count; i++)
            {
                if (pDataTable.Columns[i].ColumnName == ColumnName)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// A null or zero-length input yields "", and any failure while decoding is swallowed and
        /// also yields "", so callers cannot tell a bad blob from an empty password.
        /// </summary>
        public string DecreptPassword(byte[] bytes)
        {
            if (bytes == null)
            {
                return "";
            }

            string result = "";
            // The decoded bytes are read as UTF-16, matching the way EncreptPassword copies the
            // string's chars.
            if (bytes.Length > 0)
            {
                try
                {
                    byte[] DecryptedBytes = this.DecreptBytes(bytes);
                    result = System.Text.Encoding.Unicode.GetString(DecryptedBytes);
                }
                catch
                {

                }
            }
            return result;
        }
        
        /// <summary>
        /// The input is not checked for null; a null string throws on the length test.
        /// </summary>
        public byte[] EncreptPassword(string SourceString)
        {
            // The byte count is stored in one byte of the output, so at most 127 chars (254 bytes)
            // fit; 128 chars would need 256.
            if (SourceString.Length > 127)
            {
                ErrorDescription = "Encrepted string must be less then 128 char!";
                ErrorNumber = 51216;
                return null;
            }

            // Buffer.BlockCopy copies the raw char array, two bytes per char, which
            // Encoding.Unicode reads back in DecreptPassword.
            byte[] result = new byte[SourceString.Length * 2];
            Buffer.BlockCopy(SourceString.ToCharArray(), 0, result, 0, result.Length);

            byte[] EncryptedString = this.EncreptBytes(result);
            return EncryptedString;
        }

        /// <summary>
        /// Builds a byte array with a header byte and a chain of random-filled blocks, each hiding
        /// one real byte in its second-to-last position. Byte 0 holds a random count N from 5 to
        /// 49; the first block (N+2 bytes) hides the source length; each later block hides one
        /// source byte and is sized by the byte hidden before it. Example: N=5 and source
        /// {0x41,0x00} gives result[0]=5, result[6]=2, result[10]=0x41, result[77]=0x00, in a
        /// 79-byte array.
        /// </summary>
        private byte[] EncreptBytes(byte[] SourceBytes)
        {
            int XMLLenght = 1;
            
            //Пармаметр NumberOfOffset запоминает количество смещений.
            //Необходим для того, чтобы после шифрации правильно дешифровать пароль.
            
            //Для генерации случайных чисел.
            Random r = new Random();
            //Параметр LengthSourceWord запоминает длину неЗашифрованного пароля.
            int LengthSourceWord = SourceBytes.Length;

            //Находим количество смещений.
            int NumberOfOffset = r.Next(5, 50);
            // The allocated size is 1 header byte, plus N+2, plus length+2, plus value+2 for every
            // source byte. This matches the block sizes laid out below.
            XMLLenght += NumberOfOffset;

            //Увеличиваем длину выходного массива байт.
            XMLLenght = XMLLenght + LengthSourceWord + 2;

            // - 2 байта для байта-длинны ввода
            // - 2 байта для байта-длинны каждого символа
            for (int i = 0; i < SourceBytes.Length; i++)
            {
                // Each source byte's value adds its own block length, so the output size depends
                // on the content as well as the length.
                XMLLenght = XMLLenght + SourceBytes[i] + 2;
            }

            byte[] result = new byte[XMLLenght];

            // N is below 50, so it always fits in the header byte. DecreptBytes reads it back to
            // find the length byte.
            result[0] = (byte)NumberOfOffset;

            int CurrentPozInResult = 1;
            // The first block starts right after the header and is N+2 bytes long.
            int CurrentLength = EncreptCalcCurrentLength(NumberOfOffset);
            EncreptFillRundom(ref result, CurrentPozInResult, CurrentLength);

            // The second-to-last slot of the block is at From+Length-2. For N=5 this is 1+7-2=6,
            // the slot DecreptBytes reads as SourceBytes[0]+1.
            result[CurrentPozInResult + (CurrentLength - 1) - 1] = (byte)LengthSourceWord;

            // The next block starts where this one ends, and its length comes from the value just
            // hidden: here the source length plus 2.
            CurrentPozInResult = EncreptCalcCurrentPoz(CurrentPozInResult, CurrentLength);
            CurrentLength = EncreptCalcCurrentLength(LengthSourceWord); ;

            // Each pass writes random filler and then overwrites one slot with the real byte, so
            // the fill must come before the store.
            for (int i = 0; i < SourceBytes.Length; i++)
            {
                EncreptFillRundom(ref result, CurrentPozInResult, CurrentLength);

                // The same From+Length-2 slot rule is used for every data byte. DecreptBytes
                // relies on this offset being fixed.
                result[CurrentPozInResult + (CurrentLength - 1) - 1] = SourceBytes[i];

                CurrentPozInResult = EncreptCalcCurrentPoz(CurrentPozInResult, CurrentLength);
                // The next block's size comes from the byte just stored. In the example, 0x41
                // makes the following block 67 bytes long.
                CurrentLength = EncreptCalcCurrentLength(SourceBytes[i]); ;
            }

            return result;
        }

        /// <summary>
        /// Returns the start of the next block: the previous start plus the previous length.
        /// </summary>
        private Int32 EncreptCalcCurrentPoz(Int32 PrevPos, Int32 PrevLength)
        {
            return PrevPos + PrevLength;
        }
        
        /// <summary>
        /// Returns a block length of the hidden value plus 2. This leaves room for at least one
        /// filler byte before the data slot and one after it.
        /// </summary>
        private Int32 EncreptCalcCurrentLength(Int32 PrevLength)
        {
            return PrevLength + 2;
        }

        /// <summary>
        /// Writes QuantityOfBytes random values from 1 to 254, starting at From. The caller
        /// overwrites one of them with real data afterwards.
        /// </summary>
        private void EncreptFillRundom(ref byte[] queue, Int32 From, Int32 QuantityOfBytes)
        {
            Random TempRundom = new Random();
            Int32 CurentPoz = From;
            for (int i = 0; i < QuantityOfBytes; i++)
            {
                queue[CurentPoz] = (byte)TempRundom.Next(1, 255);
                CurentPoz++;
            }
        }

        /// <summary>
        /// Reverses EncreptBytes by jumping from data slot to data slot rather than walking the
        /// blocks. Each jump adds the byte just read plus 2. Example: with header 5, it reads the
        /// length at 6, then the data at 6+2+2=10, then at 10+0x41+2=77. A malformed blob can index
        /// past the end, which DecreptPassword catches.
        /// </summary>
        private byte[] DecreptBytes(byte[] SourceBytes)
        {
            byte[] result = null;

            // The header value N plus 1 lands on the slot holding the length byte, because the
            // first block's data slot is at 1+(N+2)-2.
            int PointerZero = SourceBytes[0] + (2 - 1);
            int PlusStr = SourceBytes[PointerZero];

            result = new byte[PlusStr];
            // This skips to the first data slot: the length byte's slot, plus the next block's
            // length (value+2).
            PointerZero = PointerZero + PlusStr + 2;

            for (int i = 0; i < PlusStr; i++)
            {
                result[i] = SourceBytes[PointerZero];
                // Each step adds the value just read plus 2, which is the length of the block that
                // follows it.
                PointerZero = PointerZero + result[i] + 2;
            }

            return result;
        }

        /// <summary>
        /// Doubles single quotes so the text can sit inside a '...' SQL literal, for example it's
        /// becomes it''s. Null becomes "".
        /// </summary>
        private string EscapeSqlText(string Text)
        {
            return Text == null ? "" : Text.Replace("'", "''");
        }
        
        /// <summary>
        /// Uses the Compact connection when it is open, otherwise the SQL Server one; returns null
        /// when neither is open.
        /// </summary>
        public DataTable DBTableNames(SqlCeConnection DBCeConnection, SqlConnection DBConnection)
        {
            if ((DBCeConnection != null) && (DBCeConnection.State == ConnectionState.Open))
            {
                return DBTableNames(DBCeConnection);
            }
            if ((DBConnection != null) && (DBConnection.State == ConnectionState.Open))
            {
                return DBTableNames(DBConnection);
            }
            return null;
        }
        
        /// <summary>
        /// On failure the error fields are set and the returned table is empty, not null.
        /// </summary>
        public DataTable DBTableNames(SqlConnection DBConnection)
        {
            DataTable result = new DataTable();

            try
            {
                result = DBConnection.GetSchema("Tables");
                // Sorting through DefaultView and ToTable gives a new table already ordered by
                // TABLE_NAME.
                result.DefaultView.Sort = "[TABLE_NAME]";
                result = result.DefaultView.ToTable();
            }
            catch (SqlException ex)
            {
                ErrorDescription = ex.Errors[0].Message;
                ErrorNumber = 51109;
            }
            catch (Exception ex)
            {
                ErrorNumber = 51109;
                ErrorDescription = ex.Message;
            }
            return result;
        }
        
        /// <summary>
        /// Compact has no GetSchema("Tables") path here, so the list comes from querying
        /// INFORMATION_SCHEMA.TABLES and sorting it the same way.
        /// </summary>
        public DataTable DBTableNames(SqlCeConnection DBCeConnection)
        {
            DataTable result = new DataTable();

            try
            {
                SqlCeDataAdapter ADO = new SqlCeDataAdapter("SELECT * FROM INFORMATION_SCHEMA.TABLES", DBCeConnection);
                ADO.Fill(result);
                result.DefaultView.Sort = "[TABLE_NAME]";
                result = result.DefaultView.ToTable();
            }
            catch (SqlCeException ex)
            {
                ErrorDescription = ex.Errors[0].Message;
                ErrorNumber = 51109;
            }
            catch (Exception ex)
            {
                ErrorNumber = 51109;
                ErrorDescription = ex.Message;
            }
            return result;
        }
        
        /// <summary>
        /// Routes to the Compact or SQL Server column listing in the same order of preference as
        /// DBTableNames; returns null when no connection is open.
        /// </summary>
        public DataTable DBTableColumnNames(string TableName, SqlCeConnection DBCeConnection, SqlConnection DBConnection, int CommandTimeout)
        {
            if ((DBCeConnection != null) && (DBCeConnection.State == ConnectionState.Open))
            {
                return DBTableColumnNames(TableName, DBCeConnection, CommandTimeout);
            }
            if ((DBConnection != null) && (DBConnection.State == ConnectionState.Open))
            {
                return DBTableColumnNames(TableName, DBConnection, CommandTimeout);
            }
            return null;
        }
        
        /// <summary>
        /// Returns the INFORMATION_SCHEMA.COLUMNS rows for one table, or an empty table with the
        /// error fields set on failure.
        /// </summary>
        public DataTable DBTableColumnNames(string TableName, SqlConnection DBConnection, int CommandTimeout)
        {
            DataTable result = new DataTable();

            try
            {
                SqlDataAdapter ADO = new SqlDataAdapter("SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @TableName", DBConnection);
                // The table name is passed as a trimmed parameter rather than pasted into the SQL
                // text.
                ADO.SelectCommand.Parameters.AddWithValue("@TableName", TableName.Trim());
                ADO.SelectCommand.CommandTimeout = CommandTimeout;
                ADO.Fill(result);
            }
            catch (SqlException ex)
            {
                ErrorDescription = ex.Errors[0].Message;
                ErrorNumber = 51109;
            }
            catch (Exception ex)
            {
                ErrorNumber = 51109;
                ErrorDescription = ex.Message;
            }
            return result;
        }
        
        public DataTable DBTableColumnNames(string TableName, SqlCeConnection DBCeConnection, int CommandTimeout)
        {
            DataTable result = new DataTable();

            try
            {
                SqlCeDataAdapter ADO = new SqlCeDataAdapter("SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @TableName", DBCeConnection);
                ADO.SelectCommand.Parameters.AddWithValue("@TableName", TableName.Trim());
                ADO.Fill(result);
            }
            catch (SqlCeException ex)
            {
                ErrorDescription = ex.Errors[0].Message;
                ErrorNumber = 51109;
            }
            catch (Exception ex)
            {
                ErrorNumber = 51109;
                ErrorDescription = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Puts [Level] first in a comma-separated sort expression and drops any other term that
        /// contains it. Example: "[Name],[Level] DESC" becomes "[Level],[Name]". An empty input
        /// returns just "[Level]".
        /// </summary>
        public string SortForTree(string SORT_String)
        {

            if (SORT_String == "")
            {
                // Replace sort for Tree
                return "[Level]";
            }

            //-------------------------------------------------
            // Remove [Level] from Sort Expression

            string tmpText = "";
            // The split is on plain commas, so each term keeps any spaces and sort direction it
            // had.
            string[] TextPaths = SORT_String.Split(new Char[] { ',' });
            for (int i = 0; i < TextPaths.Length; i++)
            {
                // A term is dropped if [Level] appears anywhere in it, including its DESC or ASC
                // suffix.
                if (TextPaths[i].IndexOf("[Level]") == -1)
                {
                    tmpText = tmpText + "," + TextPaths[i];
                }
            }

            return "[Level]" + tmpText;
        }
        
        /// <summary>
        /// Treats a null table, a table with no rows, or a table with no columns as empty.
        /// </summary>
        public bool IsDataTableEmpty(DataTable ImportedResultsDataTable)
        {
            bool ResultValue = false;

            if (ImportedResultsDataTable == null)
            {
                ResultValue = true;
            }
            else if (ImportedResultsDataTable.Rows.Count == 0)
            {
                ResultValue = true;
            }
            else if (ImportedResultsDataTable.Columns.Count == 0)
            {
                ResultValue = true;
            }
            if (ResultValue == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reports a file as locked when it cannot be opened for exclusive read-write access; a
        /// missing file counts as unlocked.
        /// </summary>
        public bool IsFileLocked(string FilePathAndName)
        {
            FileInfo file = new FileInfo(FilePathAndName);

            if (!file.Exists)
            {
                return false;
            }

            FileStream stream = null;
            try
            {
                // FileShare.None fails with an IOException if any other handle is open. Other
                // exceptions, such as missing permissions, are not caught and reach the caller.
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                return true;
            }
            if (stream != null)
                stream.Close();

            //File is not locked
            return false;
        }

        /// <summary>
        /// Joins the non-zero values of one column into a comma list. Example: IDs 5, 0, 9 with the
        /// default flag give "0,5,9". Without the flag the result is "5,9".
        /// </summary>
        public string GetIDsFromDatatable(DataTable SourceDatatable, string ID_FieldName, bool ReturnZeroIncaseNoRezult = true)
        {
            // The leading "0" keeps the list non-empty, so it can still go into an IN (...) clause
            // when no rows qualify.
            string IDsList = ReturnZeroIncaseNoRezult ? "0" : "";
            if (this.CheckColumnExistanceInDataTable(SourceDatatable, ID_FieldName) == false)
            {
                // A missing column returns "" whatever the flag says.
                return "";
            }

            foreach (DataRow Row in SourceDatatable.Rows)
            {
                // Values that GetIntValue turns into 0 are skipped, but the raw cell text is what
                // gets appended.
                if (GetIntValue(Row[ID_FieldName].ToString()) != 0)
                {
                    IDsList += (IDsList == "" ? "" : ",") + Row[ID_FieldName].ToString();
                }
            }
            return IDsList;
        }

        /// <summary>
        /// Copies SequenceNumber, and unless ChangeOnlySequenceNumber is set also ParentID and
        /// Level, from SourceDataTable into the stored rows with matching IDs. It loads the whole
        /// table, edits it in memory and writes it back with a command builder. It uses the
        /// caller's transaction when one is passed, committing or rolling back only a transaction
        /// it opened itself. It returns true without doing anything when no connection is open.
        /// </summary>
        public bool SaveTreeStructure(DataTable SourceDataTable, string TableName, string ID_FieldName,
                                      SqlCeConnection DBCeConnection, SqlCeTransaction oCeTrans,
                                      SqlConnection DBConnection, SqlTransaction oTrans, int CommandTimeout,
                                       int OA_UsersID, string ActionSource, bool ChangeOnlySequenceNumber = false)
        {
            if (this.CheckColumnExistanceInDataTable(SourceDataTable, ID_FieldName) == false)
            {
                ErrorDescription = "Field [" + ID_FieldName + "]. Table [" + TableName + "]";
                ErrorCommand = "";
                ErrorNumber = 51136; //Field not exists or null
                return false;
            }

            if (this.CheckColumnExistanceInDataTable(SourceDataTable, "SequenceNumber") == false)
            {
                ErrorDescription = "Field [SequenceNumber]. Table [" + TableName + "]";
                ErrorCommand = "";
                ErrorNumber = 51136; //Field not exists or null
                return false;
            }

            if (ChangeOnlySequenceNumber == false)
            {
                if (this.CheckColumnExistanceInDataTable(SourceDataTable, "ParentID") == false)
                {
                    ErrorDescription = "Field [ParentID] Table [" + TableName + "]";
                    ErrorCommand = "";
                    ErrorNumber = 51136; //Field not exists or null
                    return false;
                }

                if (this.CheckColumnExistanceInDataTable(SourceDataTable, "Level") == false)
                {
                    ErrorDescription = "Field [Level] Table [" + TableName + "]";
                    ErrorCommand = "";
                    ErrorNumber = 51136; //Field not exists or null
                    return false;
                }
            }





            // The Compact and SQL Server branches below run the same steps and differ only in
            // provider types and the command timeout.
            if ((DBCeConnection != null) && (DBCeConnection.State == ConnectionState.Open))
            {
                //-----------------------------
                // This Action for Database MS Compact

                SqlCeDataAdapter ADO = new SqlCeDataAdapter();
                SqlCeCommandBuilder CMD_Builder = new SqlCeCommandBuilder();
                DataTable TempDT = new DataTable();

                #region For Compact Database

                SqlCeTransaction tran;
                // An external transaction is reused as is, and its commit or rollback is left to
                // the caller.
                if (oCeTrans != null)
                {
                    tran = oCeTrans;
                }
                else
                {
                    tran = DBCeConnection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
                }

                try
                {
                    // The table is read with the same ID ordering used for the source rows below,
                    // so the matches come in rising position.
                    ADO = new SqlCeDataAdapter("SELECT * FROM [" + TableName + "] ORDER BY " + ID_FieldName, DBCeConnection);
                    ADO.SelectCommand.Transaction = tran;
                    ADO.Fill(TempDT);
                    // The command builder derives the UPDATE commands from this SELECT, so the
                    // table needs a primary key for ADO.Update to work.
                    CMD_Builder = new SqlCeCommandBuilder(ADO);
                    // The source rows are sorted by ID to line up with TempDT's order.
                    DataRow[] Rows = SourceDataTable.Select("", ID_FieldName);

                    // The index of the previous match is passed to FindInDataTable for the next
                    // row; with both sets in ID order, later IDs are found at later positions.
                    int LastIndexFoundInDataTable = 0;
                    for (int I = 0; I < Rows.Length; I++)
                    {
                        string CurrentIDValue = Rows[I][ID_FieldName].ToString();
                        int IndexFoundInDataTable = this.FindInDataTable(TempDT, ID_FieldName, Rows[I][ID_FieldName].ToString(), LastIndexFoundInDataTable, false);
                        if (IndexFoundInDataTable > -1)
                        {
                            if (ChangeOnlySequenceNumber == false)
                            {
                                TempDT.Rows[IndexFoundInDataTable]["ParentID"] = Rows[I]["ParentID"];
                                TempDT.Rows[IndexFoundInDataTable]["Level"] = Rows[I]["Level"];
                            }
                            TempDT.Rows[IndexFoundInDataTable]["SequenceNumber"] = Rows[I]["SequenceNumber"];

                            LastIndexFoundInDataTable = IndexFoundInDataTable;
                        }

                    }

                    // Only rows whose values were changed above are sent to the database.
                    ADO.Update(TempDT);

                    //For external Transactions
                    if (oCeTrans == null)
                    {
                        tran.Commit();
                    }

                    TempDT.Dispose();
                    CMD_Builder.Dispose();

                }
                catch (SqlCeException ex)
                {
                    //For Compact Database

                    if (oCeTrans == null)
                    {
                        // Only a transaction opened here is rolled back; the error text is then
                        // built from the provider's error collection.
                        tran.Rollback();
                    }

                    #region Exception
                    SqlCeErrorCollection errorCollection = ex.Errors;
                    StringBuilder bld = new StringBuilder();
                    Exception inner = ex.InnerException;

                    ErrorDescription = "";
                    foreach (SqlCeError err in errorCollection)
                    {
                        ErrorDescription += ex.Errors[0].Message;
                        ErrorNumber = 51109;
                    }
                    #endregion

                    return false;
                }
                catch (Exception ex)
                {
                    // This catch only records the error and returns false.
                    ErrorNumber = 51109;
                    ErrorDescription = ex.Message;
                    return false;
                }


                #endregion


            }
            else if ((DBConnection != null) && (DBConnection.State == ConnectionState.Open))
            {
                //-----------------------------
                // This Action for SQL Server Database

                SqlDataAdapter ADO = new SqlDataAdapter();
                SqlCommandBuilder CMD_Builder = new SqlCommandBuilder();
                DataTable TempDT = new DataTable();

                #region For FULL SQL Server Database

                SqlTransaction tran;
                if (oTrans != null)
                {
                    tran = oTrans;
                }
                else
                {
                    tran = DBConnection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
                }
                try
                {
                    // This uses the same SELECT-all-in-ID-order approach as the Compact branch,
                    // with the caller's command timeout applied.
                    ADO = new SqlDataAdapter("SELECT * FROM [" + TableName + "] ORDER BY " + ID_FieldName, DBConnection);
                    ADO.SelectCommand.CommandTimeout = CommandTimeout;
                    ADO.SelectCommand.Transaction = tran;
                    ADO.Fill(TempDT);
                    CMD_Builder = new SqlCommandBuilder(ADO);
                    DataRow[] Rows = SourceDataTable.Select("", ID_FieldName);

                    // As in the Compact branch, matching moves forward through TempDT from the
                    // last hit.
                    int LastIndexFoundInDataTable = 0;
                    for (int I = 0; I < Rows.Length; I++)
                    {
                        int IndexFoundInDataTable = this.FindInDataTable(TempDT, ID_FieldName, Rows[I][ID_FieldName].ToString(), LastIndexFoundInDataTable, false);
                        if (IndexFoundInDataTable > -1)
                        {
                            if (ChangeOnlySequenceNumber == false)
                            {
                                TempDT.Rows[IndexFoundInDataTable]["ParentID"] = Rows[I]["ParentID"];
                                TempDT.Rows[IndexFoundInDataTable]["Level"] = Rows[I]["Level"];
                            }
                            TempDT.Rows[IndexFoundInDataTable]["SequenceNumber"] = Rows[I]["SequenceNumber"];

                            LastIndexFoundInDataTable = IndexFoundInDataTable;
                        }

                    }

                    // Writes the changed rows back inside the same transaction that read them.
                    ADO.Update(TempDT);

                    //For external Transactions
                    if (oTrans == null)
                    {
                        tran.Commit();
                    }

                    TempDT.Dispose();
                    CMD_Builder.Dispose();

                }
                catch (SqlException ex)
                {
                    if (oTrans == null)
                    {
                        tran.Rollback();
                    }

                    #region Exception
                    SqlErrorCollection errorCollection = ex.Errors;
                    StringBuilder bld = new StringBuilder();
                    Exception inner = ex.InnerException;

                    ErrorDescription = "";
                    foreach (SqlError err in errorCollection)
                    {
                        ErrorDescription += ex.Errors[0].Message;
                        ErrorNumber = 51109;
                    }
                    #endregion

                    return false;
                }
                catch (Exception ex)
                {
                    ErrorNumber = 51109;
                    ErrorDescription = ex.Message;
                    return false;
                }

                #endregion
            }

            // This is also reached when neither connection is open, so true does not mean that any
            // rows were written.
            return true;
        }

        /// <summary>
        /// Tests whether any row of TableName matches WHEREstring. An empty table name, no open
        /// connection, or any result other than "1" gives false.
        /// </summary>
        public bool IsRecordExists(string TableName, string WHEREstring,
                                   SqlCeConnection DBCeConnection, SqlConnection DBConnection,
                                   SqlCeTransaction oCeTrans, SqlTransaction oTrans, int CommandTimeout)
        {
            if (TableName == "")
            {
                return false;
            }
            string Result = "";

            if ((DBCeConnection != null) && (DBCeConnection.State == ConnectionState.Open))
            {
                // On Compact, selecting the constant 1 from the matching rows yields "1" only if
                // at least one row matches.
                Result = GetValue("1", TableName, GlueWHERE(WHEREstring), DBCeConnection, CommandTimeout, oCeTrans);
            }
            else if ((DBConnection != null) && (DBConnection.State == ConnectionState.Open))
            {
                // On SQL Server the whole IF EXISTS ... SELECT 1 ELSE SELECT 0 batch runs as one
                // statement, so the result is always "1" or "0".
                Result = GetValue(" IF EXISTS(SELECT * FROM " + TableName + " " + GlueWHERE(WHEREstring) + ") SELECT 1 ELSE SELECT 0", DBConnection, CommandTimeout, oTrans);
            }
            if (Result == "1")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gives the next document number for one transaction type within the calendar year of
        /// DocumentDate: normally the year's highest number plus 1. If the highest number already
        /// equals Int32.MaxValue, it instead returns the first unused number counting up from 1.
        /// </summary>
        public int GetNewNumericDocumentNumber(DateTime DocumentDate, int OA_TransactionTypesID, SqlCeConnection DBCeConnection, SqlConnection DBConnection,
                            int CommandTimeout, SqlCeTransaction oCeTrans, SqlTransaction oTrans)
        {
            int _YearToFind = DocumentDate.Year;

            // The year range runs from 'Y-1-1' inclusive to '(Y+1)-1-1' exclusive, built as text
            // literals from DocumentDate.Year.
            string sql = "SELECT MAX(NumericDocumentNumber) FROM [OA_Transactions] " +
                         "WHERE [OA_TransactionTypesID]=" + OA_TransactionTypesID.ToString() + " " +
                          "AND [DocumentDate]>='" + _YearToFind + "-1-1' " +
                         "AND [DocumentDate]<'" + (_YearToFind + 1) + "-1-1'";

            int _Result = this.GetIntValue(GetValue(sql, DBCeConnection, DBConnection, CommandTimeout, oCeTrans, oTrans).ToString());

            // Adding 1 to Int32.MaxValue would overflow, so this case searches for a gap instead.
            if (_Result == System.Int32.MaxValue)
            {
                DataTable _DataTableForFindGap = new DataTable();
                string _SQLind = "SELECT [NumericDocumentNumber] FROM [OA_Transactions] " +
                          "WHERE [OA_TransactionTypesID]=" + OA_TransactionTypesID.ToString() + " " +
                          "AND [DocumentDate]>='" + _YearToFind + "-1-1' " +
                         "AND [DocumentDate]<'" + (_YearToFind + 1) + "-1-1' " +
                         "ORDER BY [NumericDocumentNumber] ";

                FillDataTableFromDatabase(_SQLind, _DataTableForFindGap,
                                      DBCeConnection, DBConnection, CommandTimeout, oCeTrans, oTrans);

                // The counter starts at 1 and moves up past each number it meets. Example: stored
                // numbers 1, 2, 4 give 1→2→3; 4 is above 3, so the loop stops and returns 3.
                Int32 _NumberOfDocument = 1;
                foreach (DataRow _OneRow in _DataTableForFindGap.Rows)
                {
                    // Numbers below the counter, such as duplicates or values of 0 or less, are
                    // passed over without stopping the search.
                    if (_NumberOfDocument <= this.GetIntValue(_OneRow[0].ToString()))
                    {
                        if (_NumberOfDocument == this.GetIntValue(_OneRow[0].ToString()))
                        {
                            _NumberOfDocument++;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                _DataTableForFindGap = null;
                return _NumberOfDocument;
            }

            // This runs the MAX query a second time rather than reusing _Result, and adds 1 to
            // what it returns.
            return (this.GetIntValue(GetValue(sql, DBCeConnection, DBConnection, CommandTimeout, oCeTrans, oTrans).ToString()) + 1);
        }


        #endregion

        #region HASP Functions

        /// <summary>
        /// Does nothing for an evaluation copy. The error fields are copied from HASP_Tools before
        /// HASP_LogOut runs, so they show its state from before this logout.
        /// </summary>
        public void HASP_LogOut()
        {
            if (this.EvaluationCopy == true) { return; }

            this.cleareErrorProps();

            //-------------------------------------
            this.ErrorNumber = HASP_Tools.ErrorNumber;
            this.ErrorDescription = HASP_Tools.ErrorDescription;
            this.ErrorCommand = HASP_Tools.ErrorCommand;
            //-------------------------------------

            HASP_Tools.HASP_LogOut();
        }

        /// <summary>
        /// An evaluation copy is always reported as detected. Otherwise HASP_Tools does the
        /// detection and its error fields are copied onto this object.
        /// </summary>
        public bool HASP_Detect(bool HASP_IsLocal, string HASP_IPAddress)
        {
            if (this.EvaluationCopy == true) { return true; }

            this.cleareErrorProps();

            //-------------------------------------
            bool _Result = HASP_Tools.HASP_Detect(HASP_IsLocal, HASP_IPAddress);
            //-------------------------------------
            this.ErrorNumber = HASP_Tools.ErrorNumber;
            this.ErrorDescription = HASP_Tools.ErrorDescription;
            this.ErrorCommand = HASP_Tools.ErrorCommand;
            //-------------------------------------
            return _Result;
        }

        /// <summary>
        /// Passes the user table and active count through to HASP_Tools. An evaluation copy returns
        /// true with both left untouched.
        /// </summary>
        public bool HASP_Users(ref DataTable HASP_Users, ref Int32 ActiveUsersCount)
        {
            if (this.EvaluationCopy == true) { return true; }

            this.cleareErrorProps();
            //-------------------------------------
            bool _Result = HASP_Tools.HASP_Users(ref HASP_Users, ref ActiveUsersCount);
            //-------------------------------------
            this.ErrorNumber = HASP_Tools.ErrorNumber;
            this.ErrorDescription = HASP_Tools.ErrorDescription;
            this.ErrorCommand = HASP_Tools.ErrorCommand;
            //-------------------------------------
            return _Result;
        }

        /// <summary>
        /// An evaluation copy gets the multi-currency license type and true, with the other outputs
        /// left as passed in. Otherwise the outputs start from HASP_Tools' cached values and are
        /// refreshed by GetHASP_MEMO only when GetFromHASP is set. Without it, LicenseType,
        /// Programming and ManagerialAccounting keep the caller's values.
        /// </summary>
        public bool HASP_MEMO(bool HASPIsLocal, string HASP_IPAddress, ref DateTime ResultDateTime, ref int Resultint,
                              ref LicenseCurrencyTypeENUM LicenseType, ref Int32 Manufacturing, ref Int32 Programming, ref Int32 ManagerialAccounting,
                              ref Int32 CreateTablesAndViews, bool GetFromHASP = false)
        {
            if (this.EvaluationCopy == true)
            {
                LicenseType = LicenseCurrencyTypeENUM.LicenseTypeENUM_MultyCurrency;
                return true;
            }

            bool _result = true;

            this.cleareErrorProps();

            // These cached values become the outputs whenever GetFromHASP is false.
            ResultDateTime = HASP_Tools.HASPDate;
            Resultint = HASP_Tools.HASPUsersLimit;
            Manufacturing = HASP_Tools.LicenseManufacturing;
            CreateTablesAndViews = HASP_Tools.LicenseCreateTablesAndViews;

            if (GetFromHASP)
            {
                _result = HASP_Tools.GetHASP_MEMO(HASPIsLocal, HASP_IPAddress, ref ResultDateTime, ref Resultint,
                                                       ref LicenseType, ref Manufacturing, ref Programming, ref ManagerialAccounting, ref CreateTablesAndViews);
            }

            //-------------------------------------
            this.ErrorNumber = HASP_Tools.ErrorNumber;
            this.ErrorDescription = HASP_Tools.ErrorDescription;
            this.ErrorCommand = HASP_Tools.ErrorCommand;
            //-------------------------------------
            return _result;
        }

        /// <summary>
        /// Returns only HASP_Tools' cached values without querying or clearing the error fields,
        /// and always returns true.
        /// </summary>
        public bool HASP_MEMO(ref DateTime ResultDateTime, ref int HASPUsersLimit,
                              ref LicenseCurrencyTypeENUM LicenseType, ref Int32 Manufacturing)
        {
            if (this.EvaluationCopy == true)
            {
                LicenseType = LicenseCurrencyTypeENUM.LicenseTypeENUM_MultyCurrency;
                return true;
            }

            ResultDateTime = HASP_Tools.HASPDate;
            HASPUsersLimit = HASP_Tools.HASPUsersLimit;
            LicenseType = HASP_Tools.LicenseType;
            Manufacturing = HASP_Tools.LicenseManufacturing;
            return true;
        }

        /// <summary>
        /// Writes the license held by HASP_Tools to PathFile and copies its error fields back. An
        /// evaluation copy skips this and returns true.
        /// </summary>
        public bool SaveHASPLicenseToFile(string PathFile)
        {
            if (this.EvaluationCopy == true) { return true; }

            this.cleareErrorProps();
            //-------------------------------------
            bool _Result = HASP_Tools.SaveHASPLicenseToFile(PathFile);
            //-------------------------------------
            this.ErrorNumber = HASP_Tools.ErrorNumber;
            this.ErrorDescription = HASP_Tools.ErrorDescription;
            this.ErrorCommand = HASP_Tools.ErrorCommand;
            //-------------------------------------
            return _Result;
        }


        /// <summary>
        /// Loads license data from PathFile into HASP_Tools, with the same evaluation-copy shortcut
        /// and error copying as the save.
        /// </summary>
        public bool ReadHASPLicenseFromFile(string PathFile)
        {
            if (this.EvaluationCopy == true) { return true; }

            this.cleareErrorProps();
            //-------------------------------------
            bool _Result = HASP_Tools.ReadHASPLicenseFromFile(PathFile);
            //-------------------------------------
            this.ErrorNumber = HASP_Tools.ErrorNumber;
            this.ErrorDescription = HASP_Tools.ErrorDescription;
            this.ErrorCommand = HASP_Tools.ErrorCommand;
            //-------------------------------------
            return _Result;
        }

        #endregion

        #region Registry

        /// <summary>
        /// Writes a string value under the program's fixed key in HKEY_CURRENT_USER; any failure is
        /// silently ignored.
        /// </summary>
        public void SetRegistry(string ValueName, string Value)
        {
            try
            {
                Registry.SetValue(@"HKEY_CURRENT_USER\DorvotroAccounting", ValueName, Value);
            }
            catch { }
        }

        /// <summary>
        /// Reads a string from the same fixed key. A missing value or any read failure falls back
        /// to DefaultValue, which is also written back when CreateIfNotExists is set.
        /// </summary>
        public string GetRegistry(string ValueName, string DefaultValue = "", bool CreateIfNotExists = false)
        {
            string ResultValue = "";
            try
            {
                // A value that is not a string makes the cast throw; the catch leaves ResultValue
                // as "", so the default is used.
                ResultValue = (string)Registry.GetValue(@"HKEY_CURRENT_USER\DorvotroAccounting", ValueName, null);
            }
            catch { }

            // GetStringValue is applied before the test, so a null from a missing value is handled
            // the same way as an empty one.
            if (this.GetStringValue(ResultValue) == "")
            {
                ResultValue = DefaultValue;
                if (CreateIfNotExists)
                {
                    try
                    {
                        Registry.SetValue(@"HKEY_CURRENT_USER\DorvotroAccounting", ValueName, DefaultValue);
                    }
                    catch { }
                }
            }

            return ResultValue;
        }

        /// <summary>
        /// Stores a byte array as a REG_BINARY value; failures are silently ignored.
        /// </summary>
        public void SetRegistryBinary(string ValueName, byte[] Value)
        {
            try
            {
                Registry.SetValue(@"HKEY_CURRENT_USER\DorvotroAccounting", ValueName, Value, RegistryValueKind.Binary);
            }
            catch { }
        }

        /// <summary>
        /// Reads a binary value and returns DefaultValue when it is missing or is not a byte array,
        /// optionally writing the default back.
        /// </summary>
        public byte[] GetRegistryBinary(string ValueName, byte[] DefaultValue, bool CreateIfNotExists = false)
        {
            byte[] ResultValue = null;

            try
            {
                // A value of another registry kind fails the byte[] cast, is caught, and leaves
                // ResultValue null.
                ResultValue = (byte[])Registry.GetValue(@"HKEY_CURRENT_USER\DorvotroAccounting", ValueName, null);
            }
            catch { }

            // Unlike GetRegistry, an existing zero-length array counts as present and is returned
            // as is.
            if (ResultValue == null)
            {
                ResultValue = DefaultValue;
                if (CreateIfNotExists)
                {
                    try
                    {
                        Registry.SetValue(@"HKEY_CURRENT_USER\DorvotroAccounting", ValueName, DefaultValue, RegistryValueKind.Binary);
                    }
                    catch { }
                }
            }

            return ResultValue;
        }

        #endregion

        #region System Options Setting Values

        /// <summary>
        /// Saves a setting through the Compact overload when that connection is open, otherwise
        /// through the SQL Server one; it does nothing when neither is open.
        /// </summary>
        public void SetSetting(string SectionName, string KeyName, string Value, Int32 OA_UsersID,
                               SqlCeConnection DBCeConnection, SqlConnection DBConnection,
                               int CommandTimeout, SqlCeTransaction oCeTrans, SqlTransaction oTrans)
        {
            if ((DBCeConnection != null) && (DBCeConnection.State == ConnectionState.Open))
            {
                this.SetSetting(SectionName, KeyName, Value, OA_UsersID, DBCeConnection, oCeTrans, CommandTimeout);
                return;
            }
            if ((DBConnection != null) && (DBConnection.State == ConnectionState.Open))
            {
                this.SetSetting(SectionName, KeyName, Value, OA_UsersID, DBConnection, oTrans, CommandTimeout);
            }
        }

        /// <summary>
        /// Stores settings as a two-level tree in OA_SystemOptions. A section row has ParentID 0
        /// and Level 0, and each key row has Level 1 with ParentID set to the section's ID, kept
        /// separately per OA_UsersID. It finds or creates the section, then updates or inserts the
        /// key. Errors are swallowed, so a failed save leaves no trace in the error fields.
        /// </summary>
        public void SetSetting(string SectionName, string KeyName, string Value, Int32 OA_UsersID,
                               SqlCeConnection DBCeConnection,
                               SqlCeTransaction oCeTrans, int CommandTimeout)
        {
            string _Value = "";
            int ParentID_ForKeySave = 0;
            string SectionNameSql = this.EscapeSqlText(SectionName);
            string KeyNameSql = this.EscapeSqlText(KeyName);

            // The section lookup matches on the escaped name; for example, a section name
            // containing it's is sent as it''s.
            _Value = this.GetValue(@"[OA_SystemOptionsID]", @"[OA_SystemOptions]", "[SectionName] = '" + SectionNameSql + "'",
                                   DBCeConnection, CommandTimeout, oCeTrans);

            SqlCeCommand cmd;
            // An existing section ID is reused; otherwise a new section row is inserted and its ID
            // read back.
            if ((_Value != "") && (int.Parse(_Value) > 0))
            {
                ParentID_ForKeySave = int.Parse(_Value);
            }
            else
            {

                // If the insert or the read-back fails, the method returns without saving the key.
                cmd = new SqlCeCommand("INSERT INTO [OA_SystemOptions] (SectionName,ParentID,Level) VALUES ('" + SectionNameSql + "','0','0')", DBCeConnection);
                try
                {
                    if (oCeTrans != null)
                    {
                        cmd.Transaction = oCeTrans;
                    }

                    cmd.ExecuteNonQuery();

                    _Value = this.GetValue(@"[OA_SystemOptionsID]", @"[OA_SystemOptions]", "[SectionName] = '" + SectionNameSql + "'",
                        DBCeConnection, CommandTimeout, oCeTrans);

                    ParentID_ForKeySave = int.Parse(_Value);
                }
                catch
                {
                    return;
                }
            }

            // User 0 stands for a shared setting and matches rows whose OA_UsersID is NULL or 0;
            // any other user matches only its own rows.
            _Value = this.GetValue(@"[OA_SystemOptionsID]", @"[OA_SystemOptions]",
                                    "ParentID=" + ParentID_ForKeySave + " AND KeyName = '" + KeyNameSql + "'" + (OA_UsersID == 0 ? @" AND (OA_UsersID IS NULL OR OA_UsersID=0)" : @" AND OA_UsersID=" + OA_UsersID.ToString()),
                                    DBCeConnection, CommandTimeout, oCeTrans);

            // A found key row is updated in place. The value is passed as a parameter, so it needs
            // no escaping.
            if ((_Value != "") && (int.Parse(_Value) > 0))
            {
                //For Update
                cmd = new SqlCeCommand(@"UPDATE [OA_SystemOptions] SET ValueString=@Value WHERE OA_SystemOptionsID=" + _Value, DBCeConnection);
                cmd.Parameters.Add("@Value", Value);
                try
                {
                    if (oCeTrans != null)
                    {
                        cmd.Transaction = oCeTrans;
                    }

                    cmd.ExecuteNonQuery();
                }
                catch
                {
                }
            }
            else
            {
                //For Insert
                cmd = new SqlCeCommand(@"INSERT INTO [OA_SystemOptions] (KeyName,ParentID,OA_UsersID,Level,ValueString) VALUES ('" + KeyNameSql + "'," + ParentID_ForKeySave + "," + OA_UsersID.ToString() + ",1,@Value)", DBCeConnection);
                // The new key row gets Level 1 under the section found above and stores the user
                // ID as given, so a shared setting is saved with OA_UsersID 0.
                cmd.Parameters.Add("@Value", Value);
                try
                {
                    if (oCeTrans != null) { cmd.Transaction = oCeTrans; }

                    cmd.ExecuteNonQuery();
                }
                catch
                {
                }
            }
        }
        #endregion
    }
}

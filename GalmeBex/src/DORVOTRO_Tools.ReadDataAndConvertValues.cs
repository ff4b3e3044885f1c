/*
 * Builds and runs SELECT statements on SQL Server Compact connections, and in places on SQL
 * Server, filling DataTables from table names, stored view declarations or caller-supplied SELECT
 * text. It also inserts rows and reads back the new identity, and converts between bytes, base64
 * strings and images, plus lenient parsing of strings into bool, int, float and double. A
 * recurring step looks up a name in [OA_Views] through GetValue. When a [ViewDeclaration] is
 * found, the query selects from that text as a derived table aliased with the name; otherwise it
 * selects from the name as a plain table. Failures are reported through the shared
 * ErrorDescription, ErrorNumber and ErrorCommand properties, while the methods return false, 0,
 * null or an empty string. The Get*Value helpers overwrite ErrorDescription on every call, so it
 * has to be read before the next helper call.
 */
#region Using directives

using System;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Data;

using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.IO;
using System.Windows.Forms;
#region ClientForGlue
using System.Security.Cryptography.X509Certificates;


#endregion

#endregion

namespace GalmeBex
{
    public partial class DORVOTRO_Tools
    {

        #region Database Functions


        /// <summary>
        /// Fills WorkingDataTable[I] from DataStruct[I] for each entry in order, so
        /// WorkingDataTable must be at least as long as DataStruct. DBCeDataAdapter is handed back
        /// holding the adapter built for the first entry, or for the last entry that had neither
        /// SELECT text nor a table name. Entries after the first use local adapters. The first
        /// failing entry returns false at once, leaving earlier tables filled and later ones unset.
        /// </summary>
        public bool ReadDataFromDatabase(int ZeroForInseretOneRecordIntoFirstDT, SqlCeConnection DBCeConnection, SaveDataToDatabasestruct[] DataStruct, DataTable[] WorkingDataTable, ref SqlCeDataAdapter DBCeDataAdapter, SqlCeTransaction oCeTrans, int CommandTimeout)
        {
            cleareErrorProps();

            string SelectionString = "";
            for (int I = 0; I < DataStruct.Length; I++)
            {
                // Each entry gets a fresh table, so the tables stored in WorkingDataTable are
                // distinct objects.
                using (DataTable WorkDT = new DataTable())
                {
                    string ViewDescriptionStr = "";

                    try
                    {
                        // An entry with neither SELECT text nor a table name still gets a table:
                        // the one-row, one-column result of SELECT '', so WorkingDataTable[I] is
                        // not left unset for it.
                        if (GetStringValue(DataStruct[I].SQL_SELECT_String) == "" && GetStringValue(DataStruct[I].TableName) == "")
                        {
                            SelectionString = "SELECT '' ; ";
                            DBCeDataAdapter = new SqlCeDataAdapter(SelectionString, DBCeConnection);
                            if (oCeTrans != null) DBCeDataAdapter.SelectCommand.Transaction = oCeTrans;
                            DBCeDataAdapter.Fill(WorkDT);
                            WorkingDataTable[I] = WorkDT;
                            continue;
                        }

                        // Only a table or view name is given, so the statement is built from it
                        // here. A non-empty SQL_SELECT_String skips to the branch further down,
                        // where that text is used as the head of the statement.
                        if (DataStruct[I].SQL_SELECT_String == null || DataStruct[I].SQL_SELECT_String == "")
                        {

                            string LimitRecords = "";
                            // For example, a SELECT_TOP_RecordsCount of 50 yields " TOP (50)",
                            // giving "SELECT  TOP (50) * FROM [Name] ...". Zero or a negative
                            // count adds nothing, and only the first entry uses the limit.
                            if (DataStruct[I].SELECT_TOP_RecordsCount > 0)
                                LimitRecords = " TOP (" + DataStruct[I].SELECT_TOP_RecordsCount.ToString() + ")";


                            if (I == 0)
                            {


                                // Looks up a stored declaration for the name, with its single
                                // quotes doubled to fit inside the N'...' literal. An empty result
                                // is treated as "no declaration", and the name is then read as a
                                // table.
                                ViewDescriptionStr = GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + DataStruct[I].TableName.Replace("'", "''") + "'",
                                                             DBCeConnection, CommandTimeout, oCeTrans);

                                if (ViewDescriptionStr == "")
                                {
                                    // Brackets are stripped from the name before one pair is put
                                    // around it, so both Orders and [Orders] become [Orders].
                                    // WHERE_String, GROUPBY_String and ORDERBY_String are appended
                                    // through GlueWHERE, GlueGROUPBY and GlueORDERBY.
                                    SelectionString = "SELECT " + LimitRecords + " * FROM [" + DataStruct[I].TableName.Replace("[", "").Replace("]", "") + "] "
                                                      + GlueWHERE(DataStruct[I].WHERE_String) + " " + GlueGROUPBY(DataStruct[I].GROUPBY_String) + " " + GlueORDERBY(DataStruct[I].ORDERBY_String);
                                    DBCeDataAdapter = new SqlCeDataAdapter(SelectionString, DBCeConnection);
                                }
                                else
                                {
                                    // The declaration text becomes a derived table aliased with
                                    // the bare name, so the appended filters and ordering can
                                    // refer to it as if it were a table.
                                    SelectionString = "SELECT " + LimitRecords + " * FROM (" + ViewDescriptionStr + " ) AS [" + DataStruct[I].TableName.Replace("[", "").Replace("]", "") + "] "
                                                      + GlueWHERE(DataStruct[I].WHERE_String) + " " + GlueGROUPBY(DataStruct[I].GROUPBY_String) + " " + GlueORDERBY(DataStruct[I].ORDERBY_String);

                                    DBCeDataAdapter = new SqlCeDataAdapter(SelectionString, DBCeConnection);
                                }

                                // Enlists the read in the caller's transaction when one is given.
                                if (oCeTrans != null) DBCeDataAdapter.SelectCommand.Transaction = oCeTrans;
                                DBCeDataAdapter.Fill(WorkDT);
                                WorkingDataTable[I] = WorkDT;
                                continue;
                            }
                            else
                            {
                                // Entries after the first go through the same lookup, but without
                                // the TOP limit.
                                ViewDescriptionStr = GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + DataStruct[I].TableName.Replace("'", "''") + "'",
                                                            DBCeConnection, CommandTimeout, oCeTrans);

                                if (ViewDescriptionStr == "")
                                {
                                    SelectionString = "SELECT * FROM [" + DataStruct[I].TableName.Replace("[", "").Replace("]", "") + "] "
                                                          + GlueWHERE(DataStruct[I].WHERE_String) + " " + GlueGROUPBY(DataStruct[I].GROUPBY_String) + " " + GlueORDERBY(DataStruct[I].ORDERBY_String);
                                }
                                else
                                {
                                    SelectionString = "SELECT * FROM (" + ViewDescriptionStr + " ) AS [" + DataStruct[I].TableName.Replace("[", "").Replace("]", "") + "]  "
                                                       + GlueWHERE(DataStruct[I].WHERE_String) + " " + GlueGROUPBY(DataStruct[I].GROUPBY_String) + " " + GlueORDERBY(DataStruct[I].ORDERBY_String);

                                }
                                // A local adapter is used so that the ref parameter keeps pointing
                                // at the adapter made for the first entry.
                                SqlCeDataAdapter DBCeDataAdapter_1 = new SqlCeDataAdapter(SelectionString, DBCeConnection);
                                if (oCeTrans != null) DBCeDataAdapter_1.SelectCommand.Transaction = oCeTrans;
                                DBCeDataAdapter_1.Fill(WorkDT);
                                WorkingDataTable[I] = WorkDT;
                                continue;
                            }

                        }


                        // SQL_SELECT_String is given, so it is used as written with only the
                        // WHERE, GROUP BY and ORDER BY parts appended. No view lookup and no TOP
                        // limit apply here.
                        if (I == 0)
                        {

                            SelectionString = DataStruct[I].SQL_SELECT_String
                                            + GlueWHERE(DataStruct[I].WHERE_String) + " " + GlueGROUPBY(DataStruct[I].GROUPBY_String) + " " + GlueORDERBY(DataStruct[I].ORDERBY_String);

                            DBCeDataAdapter = new SqlCeDataAdapter(SelectionString, DBCeConnection);
                            if (oCeTrans != null) DBCeDataAdapter.SelectCommand.Transaction = oCeTrans;
                            DBCeDataAdapter.Fill(WorkDT);
                            WorkingDataTable[I] = WorkDT;


                        }
                        else
                        {

                            SelectionString = DataStruct[I].SQL_SELECT_String
                                            + GlueWHERE(DataStruct[I].WHERE_String) + " " + GlueGROUPBY(DataStruct[I].GROUPBY_String) + " " + GlueORDERBY(DataStruct[I].ORDERBY_String);

                            SqlCeDataAdapter DBCeDataAdapter_1 = new SqlCeDataAdapter(SelectionString, DBCeConnection);

                            if (oCeTrans != null) DBCeDataAdapter_1.SelectCommand.Transaction = oCeTrans;
                            DBCeDataAdapter_1.Fill(WorkDT);
                            WorkingDataTable[I] = WorkDT;
                            continue;
                        }
                    }
                    catch (SqlCeException SQLException)
                    {
                        // Only the first error in the collection is kept. ErrorCommand holds the
                        // statement that failed.
                        ErrorDescription = SQLException.Errors[0].Message;
                        ErrorCommand = SelectionString;
                        ErrorNumber = 51109;
                        return false;
                    }
                    catch (Exception Ex)
                    {
                        ErrorCommand = SelectionString;
                        ErrorNumber = 51109;
                        // Other exceptions are passed through AnalizwError together with the fixed
                        // error number to form the description.
                        ErrorDescription = AnalizwError(ErrorNumber, Ex.Message, "", null, null, null, 0);
                        
                        return false;
                    }
                }
            }

            // Adds one row with every column at its default to the first table; any other value
            // skips this step. It runs outside the try, so an exception here is not turned into
            // ErrorDescription.
            if (ZeroForInseretOneRecordIntoFirstDT == 0)
                WorkingDataTable[0].Rows.Add(new object[] { });

            return true;

        }



        /// <summary>
        /// Reads the same way as the overload above, but with no TOP limits and no adapter handed
        /// back. Each statement is built first and then run through its own adapter. With a null
        /// WorkingDataTable, the statements, including their view lookups, are built but never run.
        /// </summary>
        public bool ReadDataFromDatabase(int ZeroForInseretOneRecordIntoFirstDT, SqlCeConnection DBCeConnection, SaveDataToDatabasestruct[] DataStruct, DataTable[] WorkingDataTable, SqlCeTransaction oCeTrans, int CommandTimeout)
        {
            cleareErrorProps();

            string SelectionString = "";
            for (int I = 0; I < DataStruct.Length; I++)
            {
                string ViewDescriptionStr = "";
                // No SELECT text and no name gives SELECT '', a single empty-string value.
                if (GetStringValue(DataStruct[I].SQL_SELECT_String) == "" && GetStringValue(DataStruct[I].TableName) == "")
                {
                    SelectionString = "SELECT ''";
                }
                else if (GetStringValue(DataStruct[I].SQL_SELECT_String) == "")
                {
                    ViewDescriptionStr = GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + DataStruct[I].TableName.Replace("'", "''") + "'",
                                                         DBCeConnection, CommandTimeout, oCeTrans);

                    if (ViewDescriptionStr == "")
                    {
                        SelectionString = "SELECT * FROM [" + DataStruct[I].TableName.Replace("[", "").Replace("]", "") + "] "
                                              + GlueWHERE(DataStruct[I].WHERE_String) + " " + GlueGROUPBY(DataStruct[I].GROUPBY_String) + " " + GlueORDERBY(DataStruct[I].ORDERBY_String);
                    }
                    else
                    {
                        SelectionString = "SELECT * FROM (" + ViewDescriptionStr + " ) AS [" + DataStruct[I].TableName.Replace("[", "").Replace("]", "") + "]  "
                                           + GlueWHERE(DataStruct[I].WHERE_String) + " " + GlueGROUPBY(DataStruct[I].GROUPBY_String) + " " + GlueORDERBY(DataStruct[I].ORDERBY_String);

                    }

                }
                else
                {
                    // Caller text is used as the head of the statement, with a space inserted
                    // before the WHERE part.
                    SelectionString = DataStruct[I].SQL_SELECT_String
                                    + " " + GlueWHERE(DataStruct[I].WHERE_String) + " " + GlueGROUPBY(DataStruct[I].GROUPBY_String) + " " + GlueORDERBY(DataStruct[I].ORDERBY_String);
                }

                try
                {
                    using (DataTable WorkDT = new DataTable())
                    {
                        // Each adapter is disposed after its Fill, while the filled table stays in
                        // WorkingDataTable.
                        using (SqlCeDataAdapter DBCeDataAdapter = new SqlCeDataAdapter(SelectionString, DBCeConnection))
                        {
                            if (oCeTrans != null)
                                DBCeDataAdapter.SelectCommand.Transaction = oCeTrans;
                            if (WorkingDataTable != null) {
                                DBCeDataAdapter.Fill(WorkDT);
                                 WorkingDataTable[I] = WorkDT; 
                            }
                        }

                    }

                }
                catch (SqlCeException SQLException)
                {
                    ErrorDescription = SQLException.Errors[0].Message;
                    ErrorCommand = SelectionString;
                    ErrorNumber = 51109;
                    return false;
                }
                catch (Exception Ex)
                {
                    ErrorCommand = SelectionString;
                    ErrorNumber = 51109;
                    ErrorDescription = AnalizwError(ErrorNumber, Ex.Message, "", null, null, null, 0); 
                    return false;
                }
                continue;
            }
            if (ZeroForInseretOneRecordIntoFirstDT == 0)
                WorkingDataTable[0].Rows.Add(new object[] { });

            return true;
        }


        /// <summary>
        /// Returns SELECT statement text for ViewName without running it. The declaration is looked
        /// up through the Ce connection when it is non-null and open, otherwise through the
        /// SqlConnection. ViewName is put inside brackets as given. For example, Stock with a count
        /// of 10 and no declaration gives "SELECT  TOP (10) * FROM [Stock] ".
        /// </summary>
        public string GetViewDescription(string ViewName, int SELECT_TOP_RecordsCount, SqlCeConnection DBCeConnection, SqlConnection DBConnection, int CommandTimeout)
        {
            string SelectionString = "";

            string LimitRecords = SELECT_TOP_RecordsCount > 0 ? " TOP (" + SELECT_TOP_RecordsCount.ToString() + ")" : "";


            string ViewDescriptionStr = "";
            if (DBCeConnection != null && DBCeConnection.State == ConnectionState.Open)
            {
                ViewDescriptionStr = GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + ViewName.Replace("'", "''") + "'",
                                              DBCeConnection, CommandTimeout, (SqlCeTransaction)null);
            } else
            {
                ViewDescriptionStr = GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + ViewName.Replace("'", "''") + "'",
                                              DBConnection, CommandTimeout, (SqlTransaction)null);
            }


            if (ViewDescriptionStr == "")
            {
                SelectionString = "SELECT " + LimitRecords + " * FROM [" + ViewName + "] ";
            }
            else
            {
                SelectionString = "SELECT " + LimitRecords + " * FROM (" + ViewDescriptionStr + " ) AS [" + ViewName + "] ";
            }
            return SelectionString;

        }

        /// <summary>
        /// Returns only the stored declaration text, empty when none is found. The connection is
        /// chosen the same way as in the overload above.
        /// </summary>
        public string GetViewDescription(string ViewName, SqlCeConnection DBCeConnection, SqlConnection DBConnection, int CommandTimeout)
        {
            string ViewDefinition = "";

            if (DBCeConnection != null && DBCeConnection.State == ConnectionState.Open) {
               ViewDefinition = GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + ViewName.Replace("'", "''") + "'", DBCeConnection, CommandTimeout, (SqlCeTransaction)null );
            } else {
                ViewDefinition = GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + ViewName.Replace("'", "''") + "'", DBConnection, CommandTimeout, (SqlTransaction)null);
            }
            return ViewDefinition;

        }
        /// <summary>
        /// Builds a query for the rows whose ID field equals ID_Value. For example, Orders,
        /// [OrderID] and 7 with no declaration give SELECT * FROM [Orders] WHERE [OrderID] = 7.
        /// </summary>
        private string ConstructSelectString(string ViewOrTableName, string ID_FieldName, int ID_Value, SqlCeConnection DBCeConnection, int CommandTimeout, SqlCeTransaction oCeTrans)
        {
            string TName = ViewOrTableName.Replace("[", "").Replace("]", "");
            string FName = ID_FieldName.Replace("[", "").Replace("]", "");

            // Without a Ce connection no declaration can be looked up, so the name is treated as a
            // table.
            if (DBCeConnection == null)
                return "SELECT * FROM [" + TName
                                + "] WHERE [" + FName
                                + "] = " + ID_Value;

            string ViewDescriptionStr = "";
            ViewDescriptionStr = GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + TName.Replace("'", "''") + "'",
                                                                                DBCeConnection, CommandTimeout, oCeTrans);

            if (ViewDescriptionStr == "")
                return "SELECT * FROM [" + TName
                                       + "] WHERE [" + FName
                                       + "] = " + ID_Value;

            return  "SELECT * FROM (" + ViewDescriptionStr + " ) AS [" + TName
                                     + "]  WHERE [" + FName
                                     + "] = " + ID_Value;
        }
        /// <summary>
        /// A non-empty SELECT_string takes precedence and only gets the WHERE part appended.
        /// ViewOrTableName is then ignored and no lookup happens.
        /// </summary>
        private string ConstructSelectString(string ViewOrTableName, string SELECT_string, string Where_string, SqlCeConnection DBCeConnection, int CommandTimeout, SqlCeTransaction oCeTrans)
        {

            if (GetStringValue(SELECT_string) != "") return SELECT_string + GlueWHERE(Where_string);

            string TName = ViewOrTableName.Replace("[", "").Replace("]", "");

            if (DBCeConnection == null )  return "SELECT * FROM [" + TName + "] " + GlueWHERE(Where_string) ;
            
            string ViewDescriptionStr = "";
            ViewDescriptionStr = GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + TName.Replace("'", "''") + "'",
                                                                                DBCeConnection, CommandTimeout, oCeTrans);

            if (ViewDescriptionStr == "")                
                return "SELECT * FROM [" + TName + "] " + GlueWHERE(Where_string);

            return "SELECT * FROM (" + ViewDescriptionStr + " ) AS [" + TName
                                     + "] " + GlueWHERE(Where_string);
            
        }
        /// <summary>
        /// Writes ID_Value into the named column of every row that is not deleted, then accepts all
        /// changes on the table.
        /// </summary>
        private void SetRelatedIDValues(DataTable lDataTable, string ID_FieldName, int ID_Value)
        {
            string FName = ID_FieldName.Replace("[", "");
            FName = FName.Replace("]", "");
            for (int I = 0; I < lDataTable.Rows.Count; I++)
            {
                // Deleted rows are skipped because reading or writing their values throws.
                if (lDataTable.Rows[I].RowState != DataRowState.Deleted)
                {
                    try
                    {
                        lDataTable.Rows[I][FName] = ID_Value;
                    }
                    catch
                    {
                        // A failing assignment, such as a missing column or a type mismatch, stops
                        // the loop. Earlier rows keep the new value, and AcceptChanges is not
                        // reached.
                        return;
                    }
                }
            }

            // After this, rows marked deleted are removed and all remaining rows are Unchanged, so
            // an adapter Update no longer sees the new IDs as pending edits.
            lDataTable.AcceptChanges();

        }

        /// <summary>
        /// Inserts one row on a SQL Server connection and returns its identity, or 0 on failure
        /// with ErrorNumber and ErrorDescription set. An empty DefaultFieldName or an empty
        /// DefaultValuesStr gives a DEFAULT VALUES insert. Otherwise the field list and values are
        /// placed as given.
        /// </summary>
        public int InsertIntoDB(string TableName, string ID_FieldName, string DefaultFieldName, string DefaultValuesStr,
                                    SqlConnection DBConnection, SqlTransaction oTrans, int CommandTimeout)
        {

            cleareErrorProps();

            int NewRecordID = 0;
            string SQLStr = "";
            if (DefaultFieldName == "")
            {
                // For example, TableName Orders gives "INSERT INTO Orders DEFAULT VALUES; SELECT
                // CAST(scope_identity() AS int);". The identity is read in the same batch, so
                // scope_identity() refers to this insert.
                SQLStr = "INSERT INTO " + TableName + " DEFAULT VALUES;    SELECT CAST(scope_identity() AS int); ";
            } else if (DefaultValuesStr == "")
            {

                SQLStr = "INSERT INTO " + TableName + " DEFAULT VALUES;    SELECT CAST(scope_identity() AS int); ";

            } else {
                SQLStr = "INSERT INTO " + TableName + " (" + DefaultFieldName + ") "
                         + " VALUES (" + DefaultValuesStr + ");    SELECT CAST(scope_identity() AS int); ";
            }


            try
            {
                using (SqlCommand insertCommand = new SqlCommand(SQLStr, DBConnection))
                {
                    insertCommand.CommandTimeout = CommandTimeout;
                    if (oTrans != null)
                        insertCommand.Transaction = oTrans;

                    // The scalar result is turned into text and back into an int through
                    // GetIntValue. A table without an identity yields DBNull, whose text is empty,
                    // so the result is 0.
                    object newID = insertCommand.ExecuteScalar().ToString();

                    if (newID != null)
                        NewRecordID = GetIntValue(newID.ToString());
                }
            }
            catch (SqlException sqlException)
            {
                SqlErrorCollection Serror = sqlException.Errors;

                StringBuilder errorMessages = new StringBuilder();
                Exception SQLInnerException = sqlException.InnerException;
                ErrorDescription = "";
                // Each SQL error is appended in turn: the AnalizwError text followed by "[number]
                // message". ErrorNumber is set to the same fixed value for every error.
                foreach (SqlError Tsqlerror in Serror) {
                    ErrorDescription += AnalizwError(Tsqlerror.Number, Tsqlerror.Message, TableName, null, DBConnection, oTrans, CommandTimeout) + "["
                                        + Tsqlerror.Number + "] " + Tsqlerror.Message;
                    ErrorNumber = 51109;
                }
                
                return 0;
                
            }
            catch (Exception Ex) {

                ErrorNumber = 51109;
                ErrorDescription = Ex.Message;
                return 0;
            }
            return NewRecordID;
        }


        public int InsertIntoDB(string TableName, string ID_FieldName, string DefaultFieldName, string DefaultValuesStr,
                                    SqlCeConnection DBCeConnection, SqlCeTransaction oCeTrans, int CommandTimeout)
        {

            cleareErrorProps();

            int NewRecordID = 0;
            string SQLStr = "";
            if (DefaultFieldName == "")
            {
                // With no field list, the rest of the statement comes from ConstructDefaults for
                // this table.
                SQLStr = "INSERT INTO " + TableName + " " + ConstructDefaults(TableName, DBCeConnection);

            }
            else if (DefaultValuesStr == "")
            {
                // For example, DefaultFieldName "A,B,C" with no values gives "INSERT INTO T
                // (A,B,C)  VALUES (DEFAULT,DEFAULT,DEFAULT)": one DEFAULT per comma-separated
                // name. Split always returns at least one element, so the Substring always has a
                // trailing comma to cut.
                string[] FieldList = DefaultFieldName.Split(',');
                string NullStringList = "";
                for (int I = 0; I < FieldList.Length; I++) NullStringList += "DEFAULT,";
                NullStringList = NullStringList.Substring(0, NullStringList.Length - 1);
                SQLStr = "INSERT INTO " + TableName + " (" + DefaultFieldName + ") "
                         + " VALUES (" + NullStringList + ")";
            }
            else
            {
                SQLStr = "INSERT INTO " + TableName + " (" + DefaultFieldName + ") "
                         + " VALUES (" + DefaultValuesStr + ")";
            }


            try
            {
                using (SqlCeCommand insertCommand = new SqlCeCommand(SQLStr, DBCeConnection))
                {
                    if (oCeTrans != null)
                        insertCommand.Transaction = oCeTrans;

                    insertCommand.ExecuteNonQuery();
                }
            }
            catch (SqlCeException sqlException)
            {
                SqlCeErrorCollection Serror = sqlException.Errors;

                StringBuilder errorMessages = new StringBuilder();
                Exception SQLInnerException = sqlException.InnerException;
                ErrorDescription = "";
                foreach (SqlCeError Tsqlerror in Serror)
                {
                    // Each error is described through CeAnalizwError from its native error number
                    // and parameters, then tagged with "[NativeError] message".
                    ErrorDescription += CeAnalizwError(Tsqlerror.NativeError, Tsqlerror.ErrorParameters, TableName, null, DBCeConnection, oCeTrans, CommandTimeout) + "["
                                        + Tsqlerror.NativeError + "] " + Tsqlerror.Message;
                    ErrorNumber = 51109;
                }

                return 0;

            }
            catch (Exception Ex)
            {

                ErrorNumber = 51109;
                ErrorDescription = Ex.Message;
                ErrorCommand = SQLStr;
                return 0;
            }


                    // @@IDENTITY is the last identity produced on this connection, so running it
                    // right after the insert gives this row's key. If it is NULL, its text is
                    // empty and int.Parse throws, landing in the catch below.
                    SQLStr = "SELECT @@IDENTITY";
            try
            {
                using (SqlCeCommand Find_Insert_Ident = new SqlCeCommand(SQLStr, DBCeConnection))
                {
                    if (oCeTrans != null)
                        Find_Insert_Ident.Transaction = oCeTrans;
                    SqlCeDataReader dataReader = Find_Insert_Ident.ExecuteReader();
                    dataReader.Read();
                     NewRecordID = int.Parse(dataReader[0].ToString());
                    dataReader.Close();
                }
            }
            catch (SqlCeException sqlException)
            {
                ErrorDescription = sqlException.Errors[0].Message;
                ErrorCommand = SQLStr;
                ErrorNumber = 51109;
               
            }
            catch (Exception Ex)
            {

                ErrorNumber = 51109;
                ErrorDescription = Ex.Message;
                ErrorCommand = SQLStr;
               
            }
            return NewRecordID;


        }

        /// <summary>
        /// Returns the bytes as a base64 string
        /// </summary>
        /// <param name="byteArrayIn">The bytes to convert</param>
        /// <returns>base64 string representing the bytes</returns>
        public string byteArrayToString(byte[] byteArrayIn)
        {
            try
            {
                // InsertLineBreaks wraps the output every 76 characters. Convert.FromBase64String
                // in byteArrayFromString ignores those line breaks, so the two methods round-trip.
                // A null array throws here and comes back as an empty string.
                return Convert.ToBase64String(byteArrayIn, Base64FormattingOptions.InsertLineBreaks);
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Converts a base64 string back to a byte array
        /// </summary>
        /// <param name="bitmapString">The base64 string to convert</param>
        /// <returns>The decoded bytes, or null if the string is not valid base64</returns>
        public byte[] byteArrayFromString(string bitmapString)
        {
            try
            {
                // A null string also throws and comes back as null, because the exception is
                // caught.
                return Convert.FromBase64String(bitmapString);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Null input returns null without touching the error properties. A stream given to
        /// Image.FromStream has to stay open for the life of the Image, so the MemoryStream is not
        /// disposed here.
        /// </summary>
        public Image byteArrayToImage(byte[] byteArrayIn)
        {
            Image returnImage = null;
            if (byteArrayIn != null)
            {
                MemoryStream ms = new MemoryStream(byteArrayIn);
                try
                {
                    returnImage = Image.FromStream(ms);
                   
                }
                catch (Exception Ex)
                { ErrorDescription = Ex.Message;
                  ErrorNumber = 51109;
                  return null;
                }
            }
            return returnImage;
        }

        /// <summary>
        /// Detects the format from the leading bytes only. The stream is disposed afterwards
        /// because nothing else reads it.
        /// </summary>
        public string byteArrayImageFormat(byte[] byteArrayIn)
        {
            if (byteArrayIn == null)
                return "";

            using (MemoryStream ms = new MemoryStream(byteArrayIn))
            {
                return GetImageFormat(ms);
            }

        }

        /// <summary>
        /// Reads up to four bytes from the stream's current position and compares the start of that
        /// buffer with each signature in turn. It returns the first match's name, or an empty
        /// string. The stream position moves past the bytes read, so a caller that reuses the
        /// stream must rewind it. A stream shorter than four bytes leaves zeros in the rest of the
        /// buffer.
        /// </summary>
        public string GetImageFormat(System.IO.Stream stream)
        {
            byte[] bmp = Encoding.ASCII.GetBytes("BM");     // BMP
            byte[] gif = Encoding.ASCII.GetBytes("GIF");    // GIF
            byte[] png = new byte[] { 137, 80, 78, 71 };    // PNG
            byte[] tiff = new byte[] { 73, 73, 42 };        // TIFF
            byte[] tiff2 = new byte[] { 77, 77, 42 };       // TIFF
            byte[] jpeg = new byte[] { 255, 216, 255, 224 }; // jpeg
            byte[] jpeg2 = new byte[] { 255, 216, 255, 225 }; // jpeg canon

            var buffer = new byte[4];
            stream.Read(buffer, 0, buffer.Length);

            // Take(n) limits the comparison to the signature's own length, so the shorter
            // signatures match on a prefix of the four bytes read.
            if (bmp.SequenceEqual(buffer.Take(bmp.Length)))
                return "bmp";
            if (gif.SequenceEqual(buffer.Take(gif.Length)))
                return "gif";
            if (png.SequenceEqual(buffer.Take(png.Length)))
                return "png";
            if (tiff.SequenceEqual(buffer.Take(tiff.Length)))
                return "tiff";
            if (tiff2.SequenceEqual(buffer.Take(tiff2.Length))) 
                return "tiff";
            if (jpeg.SequenceEqual(buffer.Take(jpeg.Length)))
                return "jpeg";
            if (jpeg2.SequenceEqual(buffer.Take(jpeg2.Length)))
                return "jpeg";

            return "";
        }
        /// <summary>
        /// Converts an image to an byte array that can then be stored in a database
        /// </summary>
        /// <param name="imageIn">The image we wish to convert</param>
        /// <returns>A byte[] represnting the image itself</returns>
        public byte[] imageToByteArray(Image imageIn, string ImageType = "")
        {
            if (imageIn != null)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    try
                    {


                        // The case names match the strings GetImageFormat returns, so a detected
                        // format can be passed straight back. Any other value, including the
                        // default empty string, saves as GIF.
                        switch (ImageType)
                        {
                            case "bmp":
                                imageIn.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                                break;
                            case "jpeg":
                                imageIn.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                                break;
                            case "gif":
                                imageIn.Save(ms, System.Drawing.Imaging.ImageFormat.Gif);
                                break;
                            case "tiff":
                                imageIn.Save(ms, System.Drawing.Imaging.ImageFormat.Tiff);
                                break;
                            case "png":
                                imageIn.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                                break;
                            default:
                                imageIn.Save(ms, System.Drawing.Imaging.ImageFormat.Gif);
                                break;
                        }
                        // ToArray copies the stream's contents, so the returned array outlives the
                        // disposed stream.
                        return ms.ToArray();
                    }
                    catch (Exception Ex)
                    {           ErrorDescription = Ex.Message;
                                ErrorNumber = 51109;
                                return null;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns everything after the last backslash. With no backslash, LastIndexOf gives -1, so
        /// the whole string comes back.
        /// </summary>
        public string GetFileNameFromPath(string pPath) {
            return pPath.Substring(pPath.LastIndexOf("\\")+1);
        }

        #endregion

        #region Data Conversion

        /************************************************************************/
        /* All the Get *Value functions are here    #begin                       */
        /************************************************************************/

        public bool GetBooleanValue(string SourceValue)
        {
            ErrorDescription = "";
            try
            {
                // Boolean.Parse accepts True or False in any letter case, with surrounding
                // whitespace. Anything else, such as "1", lands in the catch and returns false,
                // with the message kept in ErrorDescription.
                if (String.IsNullOrEmpty(SourceValue)) return false;
                return Boolean.Parse(SourceValue);
            }
            catch (Exception Ex)
            {
                ErrorDescription = Ex.Message;
            }
            return false;
        }


        public string GetStringValue(string SourceValue = "")
        {
            ErrorDescription = "";
            try
            {
                // Turns null into an empty string, so callers can compare the result with "".
                if (String.IsNullOrEmpty(SourceValue)) return "";
                return SourceValue;
            }
            catch (Exception Ex)
            {
                ErrorDescription = Ex.Message;
            }
            return "";
        }
        public DateTime GetDateTimeValue(DateTime SourceValue, bool Set_NOW_InCaseEmpty = true)
        {
            ErrorDescription = "";
            try
            {
                DateTime? x = SourceValue;
                // A DateTime can never be null or above MaxValue, so the only value rejected here
                // is DateTime.MinValue. That value becomes DateTime.Now, or stays MinValue when
                // Set_NOW_InCaseEmpty is false.
                if (x.HasValue && x.Value <= DateTime.MaxValue && x.Value > DateTime.MinValue) return SourceValue;

            }
            catch (Exception Ex)
            {
                ErrorDescription = Ex.Message;
            }
            if (Set_NOW_InCaseEmpty) return DateTime.Now;
            return DateTime.MinValue;

        }

        public float GetFloatValue(string SourceValue)
        {
            ErrorDescription = "";
            try
            {
                if (String.IsNullOrEmpty(SourceValue)) return 0;

                if (this.DecimalSeparator != ".")
                    return (float)Convert.ToDouble(SourceValue.Replace(".", DecimalSeparator));
                else
                    return (float)Convert.ToDouble(SourceValue);

            }
            catch (Exception Ex)
            {
                ErrorDescription = Ex.Message;
            }

            return 0;
        }
        public double GetDoubleValue(string SourceValue, int fraction = 8)
        {
            ErrorDescription = "";
            if (String.IsNullOrEmpty(SourceValue)) return 0;
            try
            {
                // Uses the same separator handling as GetFloatValue, then rounds to fraction
                // digits. For example, "2.123456789" with the default of 8 gives 2.12345679.
                if (this.DecimalSeparator != ".")
                    return Math.Round(Convert.ToDouble(SourceValue.Replace(".", DecimalSeparator)), fraction);
                else
                    return Math.Round(Convert.ToDouble(SourceValue), fraction);

            }
            catch (Exception Ex)
            {
                ErrorDescription = Ex.Message;
            }
            return 0;
        }

        public int GetIntValue(string SourceValue)
        {
            ErrorDescription = "";
            try
            {
                if (String.IsNullOrEmpty(SourceValue)) return 0;
                // int.Parse rejects decimals and values outside the int range. Like empty text,
                // these come back as 0, with the parse message kept in ErrorDescription.
                return int.Parse(SourceValue);
            }
            catch (Exception Ex)
            {
                ErrorDescription = Ex.Message;
            }
            return 0;
        }
        

        
        #endregion

    }
}

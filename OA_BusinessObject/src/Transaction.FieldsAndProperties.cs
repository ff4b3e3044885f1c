/*
 * Holds the state of an accounting transaction, with its property accessors, typed readers for the
 * current entry row, and SQL builders for stock lookups. Entries are held in EntriesListView. The
 * Get*Value helpers read the row at _EntryIndex once CheckIndex confirms it is in range; on
 * failure they log through ActiveDatabase.ErrorAdd and return a default instead of throwing. The
 * date, comment, document number and OA_TransactionTypesID setters also push their values into
 * TransactionLinks. The three transaction-type setters resolve name, GUID and numeric ID against
 * OA_TransactionTypes, so the three fields change together. SetVAT, SetWaybill and SetTaxDocument
 * write straight to a stored OA_Transactions row in the database they are given.
 */
namespace OA_BusinessObject
{
    using GalmeBex;
    using System;
    using System.Data;
    using System.IO;
    using System.Reflection;

    public partial class Transaction
    {
        private GalmeBex.DORVOTRO_Tools MyDORVOTRO_Tools = new GalmeBex.DORVOTRO_Tools();
        private Tools MyTools = new Tools();
        private OperationPeriod MyCheckOperationPeriod = new OperationPeriod();
        private DataTable DataTable_ = new DataTable();
        public DataTable EntriesDataTable = new DataTable();
        private DataTable FIFOLIFODataTable = new DataTable();
        private DataTable CheckStockDataTable = new DataTable();
        private DataTable MyAccountProperties = new DataTable();
        /// <summary>
        /// Fixed-size buffers: two item-property structs and two item-property tables, then one
        /// account-property struct and one account-property table. Any code that indexes these
        /// arrays has to stay within those lengths.
        /// </summary>
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MyItemPropertiesStruct = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[2];
        private DataTable[] MyItemProperties = new DataTable[2];
        private GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[] MyAccountPropsStruct = new GalmeBex.DORVOTRO_Tools.SaveDataToDatabasestruct[1];
        private DataTable[] MyAccountProps = new DataTable[1];
        /// <summary>
        /// Gets the date, comment, document number and type ID from this object's setters.
        /// Assigning through those setters keeps the two objects consistent.
        /// </summary>
        public TransactionLinks TransactionLinks = new TransactionLinks();
        public string ViewName = "ViewOA_Transactions";
        public string TableName = "OA_Transactions";
        public string IDFieldName = "OA_TransactionsID";
        public string ActionSource = "";
        /// <summary>
        /// The working list of the transaction's entries. CheckIndex, the Get*Value readers and
        /// GetPrevMainEntruIndex all address its rows by position, so the row order here is what
        /// defines an entry index.
        /// </summary>
        public DataTable EntriesListView = new DataTable();
        public DataTable EntriesFieldsDataTable = new DataTable();
        public DataTable ParametersView = new DataTable();
        public Currency MyCurrency = new Currency();
        public DataTable CurrencyList = new DataTable();
        private string ForUpdateEntriesSaveNonMainEntriesID = "";
        private string OA_EntriesIDForTransferWithinCostCentreGroup = "";
        private string OA_EntriesIDForInternalTurnOver = "";
        private string OA_AccountsIDForCheckProps = "";
        private string OA_AccountsIDForCheckStock = "";
        private string OA_CostCentreIDForCheckStock = "";
        private string LicenseMessage = "<T>To perform this action, you need a license [multicurrency] or [dual register currency]!</T>\n";
        private string LicenseMessage2 = "<T>To perform this action, you need a license [dual register currency]!</T>\n";

        /// <summary>
        /// Builds a query that returns the date, remaining stock and entry ID of earlier
        /// stock-carrying entries on one account. An entry qualifies only if its Stock is positive,
        /// it is not a reverse entry, and its AmountCalculationType is 1. GetTransactionJoin
        /// decides which transactions count as earlier.
        /// </summary>
        private string FIFO_SQLCommand_ReturnFromPrevTrnsactionString(int OA_AccountsID, int OA_CostCentreID, int OA_CostCentreGroupID, AccountWriteOffMethodENUM Metod, bool FillAdditionalFields = false, bool GetInfoForReturnTheGoods = false)
        {
            string Comm = "SELECT [T].[TransactionDate],[E].[Stock] as [Stock],[E].[OA_EntriesID] ";
            // A positive group ID widens the search to every cost centre in that group, found by
            // joining OA_CostCentre. Entries flagged TransferWithinCostCentreGroup are then left
            // out.
            if (OA_CostCentreGroupID > 0)
            {
                return Comm + "FROM [OA_CostCentre] AS [W] INNER JOIN ([OA_Transactions] AS [T] INNER JOIN [OA_Entries] AS [E] " + GetTransactionJoin() + " ) ON [W].[OA_CostCentreID]=[E].[OA_CostCentreID] AND [W].[OA_CostCentreGroupID]=" + OA_CostCentreGroupID + " WHERE [E].[Stock]>0 AND [E].[IsReverseEntry]=0 AND [E].[AmountCalculationType]=1 AND ([E].[TransferWithinCostCentreGroup]=0 OR [E].[TransferWithinCostCentreGroup] IS NULL) AND [E].[OA_AccountsID]=" + OA_AccountsID.ToString();
            }
            else
            {
                return Comm + "FROM [OA_Transactions] AS [T] INNER JOIN [OA_Entries] AS [E] " + GetTransactionJoin() + "WHERE [E].[Stock]>0 AND [E].[IsReverseEntry]=0 AND [E].[AmountCalculationType]=1 AND [E].[OA_AccountsID]=" + OA_AccountsID.ToString() + " AND [E].[OA_CostCentreID]=" + OA_CostCentreID;
            }
        }

        /// <summary>
        /// Produces the ON clause that ties an entry to its transaction, skips delayed transactions
        /// (Delay=0), and limits the result to transactions that come before this one.
        /// </summary>
        private string GetTransactionJoin()
        {
            // A saved transaction (ID > 0) orders transactions by date, then by ID. For example,
            // with ID 50 dated D: transaction 49 on D is included, transaction 51 on D is
            // excluded, and any earlier date is included. An unsaved transaction, for example
            // after ClearID, instead takes everything dated up to and including TransactionDate.
            return " ON [T].[OA_TransactionsID]=[E].[OA_TransactionsID] AND [T].[Delay]=0 " + (ID > 0
                ? " AND (([T].[TransactionDate]<" + MyDORVOTRO_Tools.SQLDateTime(TransactionDate, ActiveDatabase.isDBCompactEdition) + " AND [T].[OA_TransactionsID]<>" + _ID.ToString() + ") OR ([T].[TransactionDate]=" + MyDORVOTRO_Tools.SQLDateTime(TransactionDate, ActiveDatabase.isDBCompactEdition) + " AND [T].[OA_TransactionsID]<" + _ID.ToString() + " )) "
                : " AND [T].[TransactionDate]<=" + MyDORVOTRO_Tools.SQLDateTime(TransactionDate, ActiveDatabase.isDBCompactEdition));
        }

        /// <summary>
        /// Walks backwards from the given row, including that row, until it finds a row whose "Main
        /// entry" column reads "True", and returns the index just before that row.
        /// </summary>
        private int GetPrevMainEntruIndex(int IndexInEntriesList)
        {
            for (int i = IndexInEntriesList; i >= 0; i += -1)
            {
                if (EntriesListView.Rows[i]["Main entry"].ToString() == "True")
                {
                    // Example: with a main entry at row 3, starting from row 5 returns 2. A main
                    // entry found at row 0 gives -1.
                    return i - 1;
                }
            }

            // When no main entry lies at or before the start row, the result is 0.
            return 0;
        }

        /// <summary>
        /// Returns the latest TransactionDate stored on the same calendar day as pDate. The query
        /// uses the half-open range from that day's midnight up to the next midnight.
        /// </summary>
        public DateTime GetMaxTransactionDate(DateTime pDate)
        {
            string BeginDate = pDate.Date.ToString("yyyy-MM-dd HH:mm:ss");
            string EndDate = pDate.AddDays(1.0).Date.ToString("yyyy-MM-dd HH:mm:ss");
            string sDateTime = MyDORVOTRO_Tools.GetValue("SELECT MAX(TransactionDate) AS MaxDateTime From [OA_Transactions] WHERE [TransactionDate]>='" + BeginDate + "' AND [TransactionDate]<'" + EndDate + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            // If nothing is stored that day, the query yields an empty string and the result
            // becomes midnight of pDate. Example: a pDate at 14:30 with stored times 09:00 and
            // 11:15 returns 11:15; with no stored times it returns 00:00:00.
            if (unchecked(sDateTime == ""))
            {
                sDateTime = BeginDate;
            }

            DateTime TD = DateTime.Parse(sDateTime);
            return TD;
        }

        public DateTime TransactionDate
        {
            get
            {
                return _TransactionDate;
            }

            set
            {
                _TransactionDate = value;
                // Subtracts the millisecond component. For example, 10:15:30.250 becomes
                // 10:15:30.000.
                _TransactionDate = _TransactionDate.AddMilliseconds(-_TransactionDate.Millisecond);
                // Every assignment reruns these three steps in this order, so setting the date can
                // be expensive.
                FillCurrencyList();
                RecalculateEquivalents();
                RecalculateItemWriteOff();
                // TransactionLinks gets value exactly as it was passed, before the milliseconds
                // were stripped.
                TransactionLinks.TransactionDate = value;
            }
        }

        public string TransactionComment
        {
            get
            {
                return _TransactionComment;
            }

            set
            {
                _TransactionComment = value;
                TransactionLinks.TransactionComment = value;
            }
        }

        public string TransactionDocumentNumber
        {
            get
            {
                return _TransactionDocumentNumber;
            }

            set
            {
                // Removes every Environment.NewLine sequence, both here and in the copy passed to
                // TransactionLinks, so the number is stored as a single line.
                _TransactionDocumentNumber = value.Replace(Environment.NewLine, "");
                TransactionLinks.TransactionDocumentNumber = value.Replace(Environment.NewLine, "");
            }
        }

        public bool TransactionDelay
        {
            get
            {
                return _TransactionDelay;
            }

            set
            {
                _TransactionDelay = value;
            }
        }

        public bool TransactionDocumentalConfirm
        {
            get
            {
                return _TransactionDocumentalConfirm;
            }

            set
            {
                _TransactionDocumentalConfirm = value;
            }
        }

        /// <summary>
        /// Refuses a change only when the stored state was confirmed and the current flag is still
        /// confirmed. Clearing TransactionDocumentalConfirm first lets the check pass. A refusal
        /// logs error 51067 and returns false.
        /// </summary>
        private bool CheckDocumentalConfirm()
        {
            if (PreviousTransactionDocumentalConfirm && TransactionDocumentalConfirm)
            {
                ActiveDatabase.ErrorAdd(51067, "", "<T>For change/delete data first remove documental confirm.</T>\nOA_TransactionsID= " + _ID, "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckDocumentalConfirm", "DORVOTRO_Accounting");
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// This reader and the Int, Boolean and Double readers below all share one pattern. They
        /// read FieldName from the EntriesListView row at _EntryIndex and convert it through
        /// MyDORVOTRO_Tools. If the index is out of range, they return the type's default ("", 0,
        /// false or 0.0).
        /// </summary>
        private string GetStringValue(string FieldName)
        {
            if (CheckIndex(_EntryIndex) == false)
            {
                return "";
            }
            else
            {
                // A missing column or a failed conversion throws here. The exception is logged as
                // error 51090 together with the index and field name, and the default value is
                // returned.
                try
                {
                    return MyDORVOTRO_Tools.GetStringValue(EntriesListView.Rows[_EntryIndex][FieldName].ToString());
                }
                catch (Exception ex)
                {
                    ActiveDatabase.ErrorAdd(51090, "", ex.Message + "\nIndex=" + _EntryIndex + " FieldName=" + FieldName + TransactionMessage(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetStringValue", "DORVOTRO_Accounting");
                    return "";
                }
            }
        }

        private int GetIntValue(string FieldName)
        {
            if (CheckIndex(_EntryIndex) == false)
            {
                return 0;
            }
            else
            {
                try
                {
                    return MyDORVOTRO_Tools.GetIntValue(EntriesListView.Rows[_EntryIndex][FieldName].ToString());
                }
                catch (Exception ex)
                {
                    ActiveDatabase.ErrorAdd(51090, "", ex.Message + "\nIndex=" + _EntryIndex + " FieldName=" + FieldName + TransactionMessage(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetIntValue", "DORVOTRO_Accounting");
                    return 0;
                }
            }
        }

        private bool GetBooleanValue(string FieldName)
        {
            if (CheckIndex(_EntryIndex) == false)
            {
                return false;
            }
            else
            {
                try
                {
                    return MyDORVOTRO_Tools.GetBooleanValue(EntriesListView.Rows[_EntryIndex][FieldName].ToString());
                }
                catch (Exception ex)
                {
                    ActiveDatabase.ErrorAdd(51090, "", ex.Message + "\nIndex=" + _EntryIndex + " FieldName=" + FieldName + TransactionMessage(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetBooleanValue", "DORVOTRO_Accounting");
                    return false;
                }
            }
        }

        private double GetDoubleValue(string FieldName)
        {
            if (CheckIndex(_EntryIndex) == false)
            {
                return 0.0;
            }
            else
            {
                try
                {
                    return MyDORVOTRO_Tools.GetDoubleValue(EntriesListView.Rows[_EntryIndex][FieldName].ToString(), 8);
                }
                catch (Exception ex)
                {
                    ActiveDatabase.ErrorAdd(51090, "", ex.Message + "\nIndex=" + _EntryIndex + " FieldName=" + FieldName + " OA_TransactionID=" + _ID, "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "GetDoubleValue", "DORVOTRO_Accounting");
                    return 0.0;
                }
            }
        }

        /// <summary>
        /// Returns true when the index lies between 0 and the row count minus 1. Otherwise it logs
        /// error 51089 and returns false.
        /// </summary>
        private bool CheckIndex(int PEntryIndex = -1)
        {
            int II = _EntryIndex;
            // -1 is the marker for "use the current _EntryIndex", so passing -1 explicitly still
            // checks the current index.
            if (unchecked(PEntryIndex != -1))
            {
                II = PEntryIndex;
            }

            if (II >= 0 && II < EntriesListView.Rows.Count)
            {
                return true;
            }
            else
            {
                ActiveDatabase.ErrorAdd(51089, "", "Index=" + II + TransactionMessage() + TransactionMessage(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckIndex", "DORVOTRO_Accounting");
                return false;
            }
        }

        public int ID
        {
            get
            {
                return _ID;
            }
        }

        /// <summary>
        /// Resetting the ID to 0 makes GetTransactionJoin treat the transaction as unsaved, which
        /// switches it to the "dated on or before" filter.
        /// </summary>
        public void ClearID()
        {
            _ID = 0;
        }

        /// <summary>
        /// Reports _PreviouseTransactionHasEntries, not whether EntriesListView currently has rows.
        /// </summary>
        public bool HasEntries
        {
            get
            {
                return _PreviouseTransactionHasEntries;
            }
        }

        public string TransactionType
        {
            get
            {
                return _TransactionType;
            }

            // Looks up a type by its name, doubling single quotes inside the N'' literal. A match
            // sets the ID, the GUID and the trimmed name together.
            set
            {
                // All three type fields are cleared first. A blank value therefore leaves the
                // transaction with no type and logs nothing, and a name that is not found leaves
                // all three empty after logging error 51113.
                _OA_TransactionTypesID = 0;
                _TransactionType = "";
                _TransactionTypeGUID = "";
                if (unchecked(value.Trim() != ""))
                {
                    DataTable TableTemp = new DataTable();
                    if (MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT " + "OA_TransactionTypesID" + "," + "GUID" + " FROM " + "OA_TransactionTypes" + " WHERE " + "Name" + " =N'" + value.Trim().Replace("'", "''") + "'", TableTemp, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans) && TableTemp.Rows.Count > 0)
                    {
                        _OA_TransactionTypesID = MyDORVOTRO_Tools.GetIntValue(TableTemp.Rows[0]["OA_TransactionTypesID"].ToString());
                        _TransactionTypeGUID = TableTemp.Rows[0]["GUID"].ToString();
                        _TransactionType = value.Trim();
                    }
                    else
                    {
                        ActiveDatabase.ErrorAdd(51113, "", "[" + value.Trim() + "] <T>Record is not in table.</T>" + TransactionMessage(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "TransactionType", "DORVOTRO_Accounting");
                    }
                }
            }
        }

        public string TransactionTypeGUID
        {
            get
            {
                return _TransactionTypeGUID;
            }

            set
            {
                _OA_TransactionTypesID = 0;
                _TransactionType = "";
                _TransactionTypeGUID = "";
                if (unchecked(value.Trim() != ""))
                {
                    DataTable TableTemp = new DataTable();
                    // If the query succeeds but returns zero rows, it is treated the same as a
                    // failed query, so an unknown GUID logs 51113 and leaves the fields cleared.
                    bool GetData = MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT " + "OA_TransactionTypesID" + "," + "Name" + " FROM " + "OA_TransactionTypes" + " WHERE " + "GUID" + "=N'" + value.Trim().Replace("'", "''") + "'", TableTemp, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                    if (unchecked(GetData && TableTemp.Rows.Count == 0))
                    {
                        GetData = false;
                    }

                    if (GetData)
                    {
                        _OA_TransactionTypesID = MyDORVOTRO_Tools.GetIntValue(TableTemp.Rows[0]["OA_TransactionTypesID"].ToString());
                        _TransactionType = TableTemp.Rows[0]["Name"].ToString();
                        _TransactionTypeGUID = value.Trim();
                    }
                    else
                    {
                        ActiveDatabase.ErrorAdd(51113, "", "[" + value.Trim() + "] <T>Record is not in table.</T>" + TransactionMessage(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "TransactionTypeGUID", "DORVOTRO_Accounting");
                    }
                }
            }
        }

        public int OA_TransactionTypesID
        {
            get
            {
                return _OA_TransactionTypesID;
            }

            // Resolves the name and GUID from the numeric ID. 0 clears the type without running a
            // query.
            set
            {
                _OA_TransactionTypesID = 0;
                _TransactionType = "";
                _TransactionTypeGUID = "";
                if (value != 0)
                {
                    DataTable TableTemp = new DataTable();
                    if (MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT " + "GUID" + "," + "Name" + " FROM " + "OA_TransactionTypes" + " WHERE " + "OA_TransactionTypesID" + "=" + value.ToString(), TableTemp, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans) && TableTemp.Rows.Count > 0)
                    {
                        _TransactionType = TableTemp.Rows[0]["Name"].ToString();
                        _OA_TransactionTypesID = value;
                        _TransactionTypeGUID = TableTemp.Rows[0]["GUID"].ToString();
                    }
                    else
                    {
                        ActiveDatabase.ErrorAdd(51113, "", "[" + value.ToString() + "] <T>Record is not in table.</T>" + TransactionMessage(), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "OA_TransactionTypesID", "DORVOTRO_Accounting");
                        // Returning on failure here skips the TransactionLinks update below, so
                        // the linked object keeps its previous type.
                        return;
                    }

                    // Of the three type setters, only this one copies the type ID and name into
                    // TransactionLinks.
                    TransactionLinks._OA_TransactionTypesID = value;
                    TransactionLinks.TransactionType = _TransactionType;
                }
            }
        }

        /// <summary>
        /// Works on the database and transaction ID passed in, not on this instance. It sets the
        /// VAT document ID and number on that OA_Transactions row and returns the result of the
        /// update.
        /// </summary>
        public bool SetVAT(DataBase pActiveDatabase, int OA_TransactionsID, int RS_VAT_ID, string RS_VAT_Number)
        {
            string Result = MyDORVOTRO_Tools.GetValue("[OA_TransactionsID]", "[OA_Transactions]", " WHERE [OA_TransactionsID]=" + OA_TransactionsID.ToString(), pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
            // An empty lookup result means no row has that ID, so the method returns false without
            // running the UPDATE.
            if (unchecked(Result == ""))
            {
                return false;
            }

            // Single quotes in the number are doubled so that it fits inside the N'' literal.
            string CommString = "UPDATE [OA_Transactions] SET [RS_VAT_ID]=" + RS_VAT_ID.ToString() + ",[RS_VAT_Number]=N'" + RS_VAT_Number.Replace("'", "''") + "' WHERE [OA_TransactionsID]=" + OA_TransactionsID.ToString();
            return MyDORVOTRO_Tools.RunSQLCommand(CommString, pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout, true, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
        }

        /// <summary>
        /// Follows the same check-then-update steps as SetVAT, for the waybill ID and number.
        /// </summary>
        public bool SetWaybill(DataBase pActiveDatabase, int OA_TransactionsID, int RS_Waybill_ID, string RS_Waybill_Number)
        {
            string Result = MyDORVOTRO_Tools.GetValue("[OA_TransactionsID]", "[OA_Transactions]", " WHERE [OA_TransactionsID]=" + OA_TransactionsID.ToString(), pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
            if (unchecked(Result == ""))
            {
                return false;
            }

            string CommString = "UPDATE [OA_Transactions] SET [RS_Waybill_ID]=" + RS_Waybill_ID.ToString() + ",[RS_Waybill_Number]=N'" + RS_Waybill_Number.Replace("'", "''") + "' WHERE [OA_TransactionsID]=" + OA_TransactionsID.ToString();
            return MyDORVOTRO_Tools.RunSQLCommand(CommString, pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout, true, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
        }

        /// <summary>
        /// Follows the same check-then-update steps as SetVAT, for the tax document ID and number.
        /// </summary>
        public bool SetTaxDocument(DataBase pActiveDatabase, int OA_TransactionsID, int RS_TaxDocument_ID, string RS_TaxDocument_Number)
        {
            string Result = MyDORVOTRO_Tools.GetValue("[OA_TransactionsID]", "[OA_Transactions]", " WHERE [OA_TransactionsID]=" + OA_TransactionsID.ToString(), pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
            if (unchecked(Result == ""))
            {
                return false;
            }

            string CommString = "UPDATE [OA_Transactions] SET [RS_TaxDocument_ID]=" + RS_TaxDocument_ID.ToString() + ",[RS_TaxDocument_Number]=N'" + RS_TaxDocument_Number.Replace("'", "''") + "' WHERE [OA_TransactionsID]=" + OA_TransactionsID.ToString();
            return MyDORVOTRO_Tools.RunSQLCommand(CommString, pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout, true, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
        }
    }
}

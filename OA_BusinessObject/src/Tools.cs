/*
 * Supplies an accounting business layer with COM-visible helpers: names looked up to label
 * accounts, currencies, cost centres and cost units, date ranges split into period rows, filter
 * XML turned into a WHERE clause, the working period read from transaction dates, a small
 * arithmetic and logic evaluator, and same-day transactions reordered by one-second timestamp
 * shifts. Most database calls go through one shared MyDORVOTRO_Tools instance. Each call is passed
 * both connections and both transactions of the given DataBase. Some methods read the helper's
 * error fields right after a call. The constructor detects the decimal separator that GetDbl and
 * RoundUp depend on.
 */
using GalmeBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using System.Linq;

namespace OA_BusinessObject
{
    /// <summary>
    /// Marked ComVisible so COM clients can create it and call its public members; its state is the
    /// helper instance, the detected separator and two arrays of option labels.
    /// </summary>
    [ComVisible(true)]
    public class Tools
    {
        /// <summary>
        /// Display labels for amount calculation modes; each entry starts with a code that equals
        /// the entry's index, so index 1 is the debit calculation.
        /// </summary>
        public string[] AmountCalculationType = { "0 - Credit amount calculation (for write-off the item)",
                                                  "1 - Debit amount calculation (for return the item)",
                                                  "2 - None (for manualy set amount values)",
                                                };

        /// <summary>
        /// Labels for what to do with a disbalance; as with the array above, the leading code of
        /// each entry matches its index (0 or 1).
        /// </summary>
        public string[] ActionInCaseDisbalance = { "0 - Add disbalance to main entry",
                                        "1 - Distribute disbalance to non main entries",
                                      };
        /// <summary>
        /// Database reads and writes in this class go through this one instance. GetServerDateTime,
        /// RunSQLCommand, DBTableAddField, DBTableAddNewRecord, DBTableDeleteRecord and
        /// SetTransactionDate read its ErrorNumber, ErrorDescription or ErrorCommand afterwards, so
        /// those values must describe the call just made.
        /// </summary>
        DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools();

        /// <summary>
        /// Holds the current culture's decimal separator as text; it starts empty, the constructor
        /// fills it, and GetDbl and RoundUp both read it.
        /// </summary>
        string DecimalSeparator = "";
        public Tools()
        {
            // On a new instance the field is still empty here, so the detection below runs once
            // for each Tools object.
            if (DecimalSeparator == "")
            {
                // Finds the separator by round-tripping a value: a double column holding 1.2 is
                // turned back into text with the current culture, giving "1.2" or "1,2", and the
                // character at index 1 is taken as the separator.
                DataTable myDT = new DataTable();
                myDT.Columns.Add("DoubleField", typeof(double));
                myDT.Rows.Add(1.2);
                DecimalSeparator = myDT.Rows[0][0].ToString().Substring(1,1);
            }
        }

        public string ConstructAccountCurrencyCostString(string OA_AccountsID, string OA_CurrenciesID, string OA_CostCentreID, string OA_CostUnitID, DataBase pActiveDatabase)
        {
            // Builds a label with one tagged segment for each non-empty ID, always in the order
            // account, currency, cost centre, cost unit. With only an account ID and a cost unit
            // ID the result is " <T>Account</T> [name] <T>Cost unit</T> [name]", with a leading
            // space. All four empty gives "". A null ID is not equal to "", so it is looked up as
            // NULL.
            string ItemString = "";

            if (OA_AccountsID != "")
            {
                // Each segment is its own single-value query through the helper, with both
                // connections and transactions. IdLiteral limits the WHERE text to a plain integer
                // or NULL, whatever the caller passed.
                ItemString += " <T>Account</T> [" + MyDORVOTRO_Tools.GetValue("Account", "OA_Accounts", "OA_AccountsID=" + IdLiteral(OA_AccountsID), pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.CommandTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans) + "]";
            }
            if (OA_CurrenciesID != "")
            {
                ItemString += " <T>Currency</T> [" + MyDORVOTRO_Tools.GetValue("Currency", "OA_Currencies", "OA_CurrenciesID=" + IdLiteral(OA_CurrenciesID), pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.CommandTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans) + "]";
            }
            if (OA_CostCentreID != "")
            {
                // Cost centres and cost units are read from their Name column, while accounts and
                // currencies come from the Account and Currency columns.
                ItemString += " <T>Cost centre</T> [ " + MyDORVOTRO_Tools.GetValue("Name", "OA_CostCentre", "OA_CostCentreID=" + IdLiteral(OA_CostCentreID), pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.CommandTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans) + "]";
            }
            if (OA_CostUnitID != "")
            {
                ItemString += " <T>Cost unit</T> [" + MyDORVOTRO_Tools.GetValue("Name", "OA_CostUnit", "OA_CostUnitID=" + IdLiteral(OA_CostUnitID), pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.CommandTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans) + "]";
            }

            return ItemString;
        }

        /// <summary>
        /// Parses with the invariant culture and integer style, which allows surrounding white
        /// space and a leading sign, then writes the number back in invariant form: " 07 " becomes
        /// "7" and "-3" stays "-3". Null, empty or non-numeric text and values beyond the int range
        /// all become the literal NULL.
        /// </summary>
        private static string IdLiteral(string IdValue)
        {
            int ParsedID;
            if (IdValue != null && int.TryParse(IdValue, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out ParsedID))
            {
                return ParsedID.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            return "NULL";
        }
        public string ConstructDPCCString(DPCCstruct pDPCCstruct, DataBase pActiveDatabase)
        {
            // Adds one line for each non-empty ID list of the struct, in the order currency, cost
            // centre, cost unit. Each line is a tag followed by the looked-up names joined by ",
            // ", so a currency list "1,3" gives "\n<T>Currency</T>: " and then both names. Every
            // line starts with a newline, so a non-empty result always begins with one.
            string ResultString = "";
            if (pDPCCstruct.CurrenciesIDs != "")
            {
                ResultString += "\n<T>Currency</T>: ";
                // Splits on commas without trimming. IdLiteral still accepts " 3", because integer
                // style allows spaces. An empty piece, such as the middle of "1,,3", is looked up
                // as NULL and still takes a slot in the joined text.
                string[] CurrenciesIDsArr = pDPCCstruct.CurrenciesIDs.ToString().Split(new Char[] { ',' });
                for (int i = 0; i < CurrenciesIDsArr.Length; i++)
                {
                    ResultString += MyDORVOTRO_Tools.GetValue("Currency", "OA_Currencies", "OA_CurrenciesID=" + IdLiteral(CurrenciesIDsArr[i]), pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.CommandTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans) + ", ";
                }
                // Splitting a non-empty string yields at least one piece, so the loop has appended
                // at least one trailing ", ". Cutting the last two characters is therefore always
                // valid here.
                ResultString = ResultString.Substring(0, ResultString.Length - 2);
            }

            if (pDPCCstruct.CostCentreIDs != "")
            {
                ResultString += "\n<T>Cost centre</T>: ";
                string[] CostCentreIDsArr = pDPCCstruct.CostCentreIDs.ToString().Split(new Char[] { ',' });
                for (int i = 0; i < CostCentreIDsArr.Length; i++)
                {
                    ResultString += MyDORVOTRO_Tools.GetValue("Name", "OA_CostCentre", "OA_CostCentreID=" + IdLiteral(CostCentreIDsArr[i]), pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.CommandTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans) + ", ";
                }
                ResultString = ResultString.Substring(0, ResultString.Length - 2);
            }

            if (pDPCCstruct.CostUnitIDs != "")
            {
                ResultString += "\n<T>Cost unit</T>: ";
                string[] CostUnitIDsArr = pDPCCstruct.CostUnitIDs.ToString().Split(new Char[] { ',' });
                for (int i = 0; i < CostUnitIDsArr.Length; i++)
                {
                    ResultString += MyDORVOTRO_Tools.GetValue("Name", "OA_CostUnit", "OA_CostUnitID=" + IdLiteral(CostUnitIDsArr[i]), pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.CommandTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans) + ", ";
                }
                ResultString = ResultString.Substring(0, ResultString.Length - 2);
            }


            return ResultString;
        }

        #region Split Period

        /// <summary>
        /// Start
        /// </summary>
        /// <returns></returns>
        private DateTime PreparedStartDate()
        {
            // Default period start: midnight on 1 January of the current local year.
            return new DateTime(DateTime.Now.Year, 1, 1);
        }
        /// <summary>
        /// End
        /// </summary>
        /// <returns></returns>
        private DateTime PreparedEnd()
        {
            // Default period end: the current local time with the time of day kept, so it is not a
            // day boundary.
            return DateTime.Now;
        }

        /// <summary>
        /// Get StartDate, EndDate splited periods
        /// </summary>
        /// <param name="splitperiod"></param>
        /// <param name="StartDate"></param>
        /// <param name="EndDate"></param>
        /// <param name="DataRows"></param>
        /// <returns></returns>
        public bool GetSplitPeriods(string splitperiod, DateTime StartDate, DateTime EndDate, ref DataTable SplettedInfoDT)
        {

            // Fills the table with consecutive slices from FromDate to ToDate, where each ToDate
            // becomes the next FromDate, and stops once ToDate reaches EndDate. A Total row
            // spanning the original range is then appended. Splitting by "Month" from the 15th of
            // one month to the 10th two months later gives the 15th to the 1st, the 1st to the
            // 1st, the 1st to the 10th, then Total. Always returns true.
            DataRow NewRow;
            // From moves forward on each pass. To starts as EndDate, and the "None" case and any
            // unrecognised split name keep that value, so both produce a single slice on the first
            // pass.
            DateTime From = StartDate;
            DateTime To = EndDate;
            // Quarter number for each month index 0 to 11; month 5 reads index 4 and gives "2".
            string[] quartermonth = { "1", "1", "1", "2", "2", "2", "3", "3", "3", "4", "4", "4" };
            // Columns are created only for a table that has none. A caller's table that already
            // has columns must include FromDate, ToDate and Description, because rows are filled
            // by those names.
            if (SplettedInfoDT.Columns.Count == 0)
            {
                SplettedInfoDT.Columns.Add("FromDate", typeof(DateTime));
                SplettedInfoDT.Columns.Add("ToDate", typeof(DateTime));
                SplettedInfoDT.Columns.Add("Description", typeof(string));
            }
            // Clear drops earlier rows but keeps the columns, so the same table can be passed in
            // again for another range.
            SplettedInfoDT.Clear();
            while (true)
            {
                // Set end sate
                switch (splitperiod)
                {
                    case "None":
                        break;
                    case "Day":
                        // Day slices keep From's time and are not clamped. With a start at
                        // midnight and an EndDate at noon, the last slice ends at the following
                        // midnight, twelve hours past EndDate.
                        To = From.AddDays(1);
                        break;
                    case "FiveDay":
                        // Five-day and ten-day slices both go through EndOfDays, which snaps
                        // boundaries to the month grid of days 1, 6, 11, 16, 21, 26, 31 and to the
                        // 1st of a new month.
                        To = EndOfDays(From, EndDate, 5);
                        break;
                    case "Week":
                        // Week slices end at the next Monday at midnight, so a start on a
                        // Wednesday gives a first slice of five days.
                        To = StartOfWeek(From, EndDate);
                        break;
                    case "TenDay":
                        To = EndOfDays(From, EndDate, 10);
                        break;
                    case "Month":
                        To = EndOfMonth(From, EndDate);
                        break;
                    case "Quarter":
                        To = EndOfQuarter(From, EndDate);
                        break;
                    case "Year":
                        To = EndOfYear(From, EndDate);
                        break;
                }
                // Create new Row
                NewRow = SplettedInfoDT.NewRow();
                // The row is added before its description is set; writing to it after Rows.Add
                // still updates the row held in the table.
                NewRow["FromDate"] = From;
                NewRow["ToDate"] = To;
                SplettedInfoDT.Rows.Add(NewRow);
                //Calculate desctiption
                switch (splitperiod)
                {
                    case "None":
                        break;
                    case "Day":
                        NewRow["Description"] = From.ToString("yyyy.MM.dd");
                        break;
                    case "Week":
                    case "FiveDay":
                    case "TenDay":
                        NewRow["Description"] = From.ToString("yyyy.MM.dd");
                        break;
                    case "Month":
                        NewRow["Description"] = From.ToString("yyyy.MM");
                        break;
                    case "Quarter":
                        // Quarter text is the year, a dot and the quarter digit taken from
                        // quartermonth.
                        NewRow["Description"] = From.Year + "." + quartermonth[From.Month - 1];
                        break;
                    case "Year":
                        // The year is stored as an int; the Description column is typed string, so
                        // the DataTable converts it on assignment.
                        NewRow["Description"] = From.Year;
                        break;
                }
                // next iteration start date
                if (To >= EndDate)
                {
                    // Every helper except Day clamps its result to EndDate, so only Day slices can
                    // end past it before this exit.
                    break;
                }
                // The next slice starts exactly where this one ended, so slices neither overlap
                // nor leave gaps.
                From = To;
            }
            // go back to original dates (calculated dates maybe a little bigger/off by hours/)
            if (splitperiod != "None")
            {
                // The Total row uses the caller's original StartDate and EndDate, not the first
                // From and the last To.
                NewRow = SplettedInfoDT.NewRow();
                NewRow["FromDate"] = StartDate;
                NewRow["ToDate"] = EndDate;
                SplettedInfoDT.Rows.Add(NewRow);
            }
            // For every split other than "None", NewRow is the Total row. For "None" it is still
            // the single slice row, which therefore receives the Total description.
            NewRow["Description"] = "Total";

            return true;
        }

        #endregion Split Period

        #region Filter Interpreter
        /// <summary>
        /// Get WHERE string from filter xml structure
        /// </summary>
        /// <param name="_FilterXML"></param>
        /// <returns></returns>
        public string GetWHERE_From_FilterXML(string _FilterXML)
        {

            // Accepts three kinds of input. Null or empty gives "", and text that does not load as
            // XML is treated as a raw condition. XML yields the SQL_WHERESring attribute of the
            // first MainInfo element. In the XML case, a trimmed condition longer than five
            // characters gets "WHERE " in front unless it already starts with WHERE in any letter
            // case.
            string RequestWHERE = "";
            if (_FilterXML == null)
            {
                return "";
            }
            if (_FilterXML == "")
            {
                return "";
            }
            // No Xml
            XmlDocument TransGridDataXMLdoc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities named in the
            // filter text.
            TransGridDataXMLdoc.XmlResolver = null;
            try
            {
                TransGridDataXMLdoc.LoadXml(_FilterXML);
            }
            catch
            {
                if (_FilterXML != "")
                {
                    // Non-XML text is returned unchanged, without a WHERE prefix, when it is
                    // longer than five characters and does not begin with "<?xml"; "[Amount]>0"
                    // comes back as is. A malformed document starting with "<?xml", or any string
                    // of five characters or fewer, gives "".
                    if ((_FilterXML.Length > 5) && (_FilterXML.Substring(0, 5) != "<?xml"))
                    {
                        return _FilterXML;
                    }
                }
                return "";
            }

            RequestWHERE = "";
            try
            {
                XmlNodeList nodeList = TransGridDataXMLdoc.GetElementsByTagName("MainInfo");
                // A missing MainInfo element or attribute throws here and is swallowed, leaving
                // RequestWHERE empty, so such XML gives "".
                RequestWHERE = nodeList.Item(0).Attributes["SQL_WHERESring"].Value.ToString();
            }
            catch
            {
            }
            // Conditions of five characters or fewer, such as "A=1", come back without a prefix.
            // "[Amount]>0" becomes "WHERE [Amount]>0", and "where x=1" is left as is. The returned
            // text keeps its original spacing, because only the test trims.
            if ((RequestWHERE.ToString().Trim().Length > 5) && (RequestWHERE.Trim().ToUpper().Substring(0, 5) != "WHERE"))
            {
                RequestWHERE = "WHERE " + RequestWHERE;
            }
            return RequestWHERE;
        }
        #endregion Filter Interpreter

        #region Split Period Helper

        /// <summary>
        /// Get End of Year
        /// </summary>
        /// <param name="StartOfPeriod"></param>
        /// <param name="EndDate"></param>
        /// <returns></returns>
        private DateTime EndOfYear(DateTime StartOfPeriod, DateTime EndDate)
        {
            // Add year
            DateTime ReturnDate = StartOfPeriod.AddYears(1);
            // Move to End of Year (1 next year)
            if (ReturnDate.Year > StartOfPeriod.Year)
            {
                // AddYears(1) moves to the next calendar year, so this branch sets the slice end
                // to midnight on 1 January of that year; a start in mid-June ends on the next 1
                // January.
                ReturnDate = new DateTime(ReturnDate.Year, 1, 1);
            }

            // Not Big Enough
            if (ReturnDate > EndDate)
            {
                // Clamping to EndDate makes the last slice end exactly at the range end, which is
                // what stops the loop in GetSplitPeriods.
                return EndDate;
            }

            return ReturnDate;
        }

        /// <summary>
        /// Get End of Quarter
        /// </summary>
        /// <param name="StartOfPeriod"></param>
        /// <param name="EndDate"></param>
        /// <returns></returns>
        private DateTime EndOfQuarter(DateTime StartOfPeriod, DateTime EndDate)
        {
            // get Quarter
            int TypeOfQQQ = (StartOfPeriod.Month + 2) / 3;
            // get end of Quarter
            DateTime ReturnDate = new DateTime(StartOfPeriod.Year, 4, 1); // default first period
            // second period
            if (TypeOfQQQ == 2)
            {
                // The quarter comes from integer division (Month + 2) / 3, so months 1 to 3 give 1
                // and months 4 to 6 give 2. May gives (5 + 2) / 3 = 2 and ends on 1 July. The
                // result is the first day of the next quarter at midnight, whatever the start
                // time.
                ReturnDate = new DateTime(StartOfPeriod.Year, 7, 1);
            }
            //third period
            if (TypeOfQQQ == 3)
            {
                ReturnDate = new DateTime(StartOfPeriod.Year, 10, 1);
            }
            //Fourth peroid
            if (TypeOfQQQ == 4)
            {
                // The fourth quarter rolls over into 1 January of the following year.
                ReturnDate = new DateTime(StartOfPeriod.Year + 1, 1, 1);
            }
            // Not Big Enough
            if (ReturnDate > EndDate)
            {
                return EndDate;
            }
            return ReturnDate;
        }
        /// <summary>
        /// Get End of Month
        /// </summary>
        /// <param name="StartOfPeriod"></param>
        /// <param name="EndDate"></param>
        /// <returns></returns>
        private DateTime EndOfMonth(DateTime StartOfPeriod, DateTime EndDate)
        {
            // Add Month
            DateTime ReturnDate = StartOfPeriod.AddMonths(1);
            // Move to end of Month (1 next Month)
            if (ReturnDate.Year > StartOfPeriod.Year)
            {
                // change year
                ReturnDate = new DateTime(ReturnDate.Year, 1, 1);
            }
            else if (ReturnDate.Month > StartOfPeriod.Month)
            {
                // 1 next Month
                ReturnDate = new DateTime(ReturnDate.Year, ReturnDate.Month, 1);
            }
            // Not Big Enough
            if (ReturnDate > EndDate)
            {
                // Clamped like the other helpers, so the final month slice stops at EndDate.
                return EndDate;
            }
            // The result is midnight on the 1st of the following month. A December start takes the
            // year branch and ends on 1 January. A start on 31 January still reaches February,
            // because AddMonths clamps to the last day of February, and that date is then snapped
            // to 1 February.
            return new DateTime(ReturnDate.Year, ReturnDate.Month, 1);
        }

        /// <summary>
        /// End of Week
        /// </summary>
        /// <param name="StartOfPeriod"></param>
        /// <param name="EndDate"></param>
        /// <param name="AddDays"></param>
        /// <returns></returns>
        private DateTime EndOfDays(DateTime StartOfPeriod, DateTime EndDate, int AddDays = 5)
        {
            // Add Days
            DateTime ReturnDate = StartOfPeriod.AddDays(AddDays);
            // AddDays uses the real step (5 or 10). A step that enters a new year or month is cut
            // back to that month's 1st, so no slice crosses a month boundary: a five-day step from
            // the 29th lands on the 1st of the next month.
            if (ReturnDate.Year > StartOfPeriod.Year)
            {
                ReturnDate = new DateTime(ReturnDate.Year, 1, 1);
            }
            else if (ReturnDate.Month > StartOfPeriod.Month)
            {
                ReturnDate = new DateTime(ReturnDate.Year, ReturnDate.Month, 1);
            }
            // Not Big Enough
            if (ReturnDate > EndDate)
            {
                return EndDate;
            }
            // Rounds the day down to a multiple of five counted from the 1st and drops the time,
            // so boundaries fall on days 1, 6, 11, 16, 21, 26 and 31. From the 4th, adding 5 gives
            // the 9th; 9 / 5 * 5 = 5, and the 1st plus 5 days is the 6th. Ten-day steps from the
            // 1st land on the 11th, the 21st, then the 31st or the next 1st.
            return new DateTime(ReturnDate.Year, ReturnDate.Month, 1).AddDays((ReturnDate.Day / 5) * 5);
        }

        /// <summary>
        /// Start Of Week
        /// </summary>
        /// <param name="StartOfPeriod"></param>
        /// <param name="EndDate"></param>
        /// <returns></returns>
        private DateTime StartOfWeek(DateTime StartOfPeriod, DateTime EndDate)
        {
            // Start of Next Week
            DateTime ReturnDate = StartOfPeriod.AddDays(7);
            // Day in Week
            int DayIndex = ((int)ReturnDate.DayOfWeek) - 1;
            // Maps DayOfWeek so that Monday is 0 and Sunday is 6; Sunday's 0 - 1 = -1 wraps to 6.
            // This makes Monday the first day of a week.
            if (DayIndex < 0) { DayIndex += 7; }
            // Start of This Week
            DateTime tDate = ReturnDate.AddDays(-1 * DayIndex);
            // Not Big Enough
            if (tDate.Date > EndDate)
            {
                // The Monday's date is compared with EndDate. A Monday past the end is replaced by
                // EndDate itself, with its time kept.
                return EndDate;
            }
            // Returns, at midnight, the Monday of the week holding StartOfPeriod plus 7 days,
            // which is the first Monday after StartOfPeriod. A Wednesday start gives next
            // Wednesday with DayIndex 2, so the Monday two days earlier. A Monday start gives the
            // Monday exactly one week later.
            return ReturnDate.AddDays(-1 * DayIndex).Date;
        }

        #endregion Split Period Helper

        #region Get Special DateTimes

        /// <summary
        /// Get Server date time
        /// </summary>
        /// <param name="pActiveDatabase"></param>
        /// <returns></returns>
        public DateTime GetServerDateTime(DataBase pActiveDatabase)
        {
            // For a compact-edition database the local machine time is returned without any query.
            if (pActiveDatabase.isDBCompactEdition)
            {
                return DateTime.Now;
            }

            // GETDATE runs on the server connection only, inside the current server transaction.
            string DateStr = MyDORVOTRO_Tools.GetValue("SELECT GETDATE() AS DateTime ", pActiveDatabase.DBConnection, pActiveDatabase.CommandTimeout, pActiveDatabase.oTrans);
            if (DateStr == "")
            {
                // An empty result counts as failure: the helper's last error is recorded on the
                // DataBase as an error and local time is returned instead, so callers always get a
                // value.
                pActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                return DateTime.Now;
            }
            // DateTime.Parse uses the current culture, so the helper's text must be in a form that
            // culture can read.
            return DateTime.Parse(DateStr);
        }
        /// <summary>
        /// Get Start Date (from first not balance transaction)
        /// </summary>
        /// <param name="pActiveDatabase"></param>
        /// <returns></returns>
        public DateTime GetStartDate(DataBase pActiveDatabase)
        {
            // Set Start/last transaction dates
            DateTime Start_LastTransactionDate = PreparedStartDate();
            // The latest start-balance transaction date decides the start when one exists. Without
            // one, the start comes from GetFullPeriod, which then falls back to ordinary
            // transactions.
            string DateStr = MyDORVOTRO_Tools.GetValue("SELECT MAX([TransactionDate]) FROM [OA_Transactions] WHERE [IsStartBalance]=1", pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.CommandTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
            if (DateStr != "")
            {
                // Here the start-balance date itself is returned, after GetDateTimeValue, whereas
                // FullPeriodStart returns the day after it. CheckStartDate compares against this
                // value.
                Start_LastTransactionDate = MyDORVOTRO_Tools.GetDateTimeValue(DateTime.Parse(DateStr), true);
            }
            else
            {
                // Set Period
                DateTime LastTransactionDate = PreparedEnd();
                GetFullPeriod(ref Start_LastTransactionDate, ref LastTransactionDate, pActiveDatabase);
            }
            return Start_LastTransactionDate;

        }

        /// <summary>
        /// Runs the full three-query period lookup and keeps only the start. FullPeriodEnd repeats
        /// the same queries for the end, so asking for both reads the database twice.
        /// </summary>
        public DateTime FullPeriodStart(DataBase pActiveDataBase)
        {
            // Set Start/last transaction dates
            DateTime Start_LastTransactionDate = PreparedStartDate();
            // Set Period
            DateTime LastTransactionDate = PreparedEnd();
            GetFullPeriod(ref Start_LastTransactionDate, ref LastTransactionDate, pActiveDataBase);
            return Start_LastTransactionDate;
        }

        public DateTime FullPeriodEnd(DataBase pActiveDataBase)
        {
            // Set Start/last transaction dates
            DateTime Start_LastTransactionDate = PreparedStartDate();
            // Set Period
            DateTime LastTransactionDate = PreparedEnd();
            GetFullPeriod(ref Start_LastTransactionDate, ref LastTransactionDate, pActiveDataBase);
            return LastTransactionDate;
        }

        public void GetFullPeriod(ref DateTime StartDate, ref DateTime LastTransactionDate, DataBase pActiveDatabase)
        {
            // The incoming values are ignored. Both refs are reset to the defaults, 1 January of
            // this year and now, and keep them if the read below fails.
            StartDate = PreparedStartDate();
            LastTransactionDate = PreparedEnd();

            // Three scalar queries run in one call: slot 0 reads the last start-balance date, slot
            // 1 the first ordinary transaction date and slot 2 the last one. Each result table
            // lands at the same index of TransPeriodDT.
            DORVOTRO_Tools.SaveDataToDatabasestruct[] TransPeriodStruct = new DORVOTRO_Tools.SaveDataToDatabasestruct[3];
            DataTable[] TransPeriodDT = new DataTable[3];
            TransPeriodStruct[0].SQL_SELECT_String = "SELECT MAX([TransactionDate]) FROM [OA_Transactions] WHERE [IsStartBalance]=1";
            TransPeriodStruct[1].SQL_SELECT_String = "SELECT MIN([TransactionDate]) FROM [OA_Transactions] WHERE [IsStartBalance]=0";
            TransPeriodStruct[2].SQL_SELECT_String = "SELECT MAX([TransactionDate]) FROM [OA_Transactions] WHERE [IsStartBalance]=0";
            if (!MyDORVOTRO_Tools.ReadDataFromDatabase(1, TransPeriodStruct, TransPeriodDT, pActiveDatabase.DBCeConnection, pActiveDatabase.oCeTrans, pActiveDatabase.DBConnection, pActiveDatabase.oTrans, pActiveDatabase.CommandTimeout))
            {
                return;
            }

            string MaxStr = "";
            string MinStr = "";
            string DayStr = "";

            // MAX and MIN over no rows still return one row holding NULL, and its ToString is "",
            // which is what the empty checks below test.
            MaxStr = TransPeriodDT[0].Rows[0][0].ToString();
            MinStr = TransPeriodDT[1].Rows[0][0].ToString();
            DayStr = TransPeriodDT[2].Rows[0][0].ToString();


            if (MaxStr != "")
            {
                // The period starts at midnight of the day after the last start-balance date; a
                // start balance dated the 31st at 10:00 gives the 1st at 00:00. Without start
                // balances it starts on the first ordinary transaction's day. Without either, it
                // keeps 1 January.
                StartDate = DateTime.Parse(MaxStr).Date.AddDays(1);
            }
            else
            {
                if (MinStr != "")
                {
                    StartDate = DateTime.Parse(MinStr).Date;
                }
            }
            if (DayStr != "")
            {
                // The end is midnight after the last ordinary transaction's day, so that whole day
                // lies before the end value.
                LastTransactionDate = DateTime.Parse(DayStr).Date.AddDays(1);
            }
            else
            {
                // With no ordinary transactions the period is one day long, counted from the start
                // chosen above.
                LastTransactionDate = StartDate.AddDays(1);
            }
        }

        #endregion Get Special DateTimes

        /// <summary>
        /// Is start date
        /// </summary>
        /// <param name="ActiveDatabase"></param>
        /// <param name="DateForCheck"></param>
        /// <returns></returns>
        public bool CheckStartDate(DataBase ActiveDatabase, DateTime DateForCheck)
        {
            // Each call queries the start date again. A date is accepted only when it is strictly
            // later than that start. An equal or earlier date gives false, and so does
            // DateTime.MinValue, which stands for no date.
            DateTime StartDate = GetStartDate(ActiveDatabase);
            if (DateForCheck != System.DateTime.MinValue)
            {
                if (DateForCheck.CompareTo(StartDate) <= 0)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        #region DORVOTROTools helper

        /// <summary>
        /// GetProgenyParents
        /// </summary>
        /// <param name="ActiveDatabase"></param>
        /// <param name="TableName"></param>
        /// <param name="ID_FieldName"></param>
        /// <param name="ParentID_Value"></param>
        /// <returns></returns>
        public string GetProgenyParentIDs(DataBase ActiveDatabase, string TableName, string ID_FieldName, string ParentID_Value)
        {
            // The helper fills ProgenyIDs through the ref argument. Only the connection and
            // transaction of the active edition are passed, chosen by isDBCompactEdition. The
            // string is returned as the helper left it, so it stays empty if nothing was added.
            string ProgenyIDs = "";
            if (ActiveDatabase.isDBCompactEdition)
            {
                MyDORVOTRO_Tools.GetProgenyParents(ref ProgenyIDs, TableName, ID_FieldName, ParentID_Value.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.CommandTimeout);
            }
            else
            {
                MyDORVOTRO_Tools.GetProgenyParents(ref ProgenyIDs, TableName, ID_FieldName, ParentID_Value.ToString(), ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            }
            return ProgenyIDs;

        }

        public string GetProgenyIDs(DataBase ActiveDatabase, string TableName, string ID_FieldName, string ID_Value)
        {
            // Uses the same edition switch as GetProgenyParentIDs, but calls the helper's
            // GetProgeny with ID_Value.
            string ProgenyIDs = "";
            if (ActiveDatabase.isDBCompactEdition)
            {
                MyDORVOTRO_Tools.GetProgeny(ref ProgenyIDs, TableName, ID_FieldName, ID_Value.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.CommandTimeout);
            }
            else
            {
                MyDORVOTRO_Tools.GetProgeny(ref ProgenyIDs, TableName, ID_FieldName, ID_Value.ToString(), ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            }
            return ProgenyIDs;
        }

        /// <summary>
        /// Run sql command
        /// </summary>
        /// <param name="ActiveDatabase"></param>
        /// <param name="SQLCommand"></param>
        /// <param name="TableNameForLog"></param>
        /// <param name="ID_ValueForLog"></param>
        /// <returns></returns>
        public bool RunSQLCommand(DataBase ActiveDatabase, string SQLCommand, string TableNameForLog = "", int ID_ValueForLog = 0)
        {
            // Passes both connections, the DataBase's action-log flag and user, and the optional
            // table name and ID for the log entry. A failed command is recorded on the DataBase as
            // error 51140 with the helper's description and command text, and false is returned.
            if (!MyDORVOTRO_Tools.RunSQLCommand(SQLCommand, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.OA_UsersID, "OA_BusinessObject.Tools", TableNameForLog, ID_ValueForLog))
            {
                ActiveDatabase.ErrorAdd(51140, "", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "ListRefresh", "DORVOTRO_Accounting", 0);
                return false;
            }
            return true;
        }

        /// <summary>
        /// GetDataTable
        /// </summary>
        /// <param name="ActiveDatabase"></param>
        /// <param name="TableOrViewName"></param>
        /// <returns></returns>
        public DataTable GetDataTable(DataBase ActiveDatabase, string TableOrViewName)
        {
            DataTable RecDatatable = new DataTable();
            // The name goes straight into the FROM clause, so it must be a table or view name that
            // the active database accepts.
            string SQLCommand = "SELECT * FROM " + TableOrViewName;
            if (ActiveDatabase.isDBCompactEdition)
            {
                // In the compact edition, a view's SQL is looked up by name in OA_Views, with
                // quotes doubled in the literal. When found, it is wrapped as a derived table
                // aliased with the same name, so a view V stored as "SELECT ..." is read with
                // "SELECT * FROM (SELECT ... ) AS V".
                string ComPactSQL = MyDORVOTRO_Tools.GetValue("[ViewDeclaration]", "[OA_Views]", " [ViewName] =N'" + TableOrViewName.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans);
                if (ComPactSQL != "")
                {
                    SQLCommand = "SELECT * FROM (" + ComPactSQL + " ) AS " + TableOrViewName;
                }
            }
            // Load errors are left to the helper; the table is returned either way, possibly
            // without columns or rows.
            MyDORVOTRO_Tools.FillDataTableFromDatabase(SQLCommand, RecDatatable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            return RecDatatable;
        }

        /// <summary>
        /// GetDataTable
        /// </summary>
        /// <param name="ActiveDatabase"></param>
        /// <param name="SQLCommand"></param>
        /// <returns></returns>
        public DataTable GetDataTableUsingSQLCommand(DataBase ActiveDatabase, string SQLCommand)
        {
            DataTable RecDatatable = new DataTable();
            // Runs the caller's complete SQL text as given and returns the new table whatever the
            // fill result was.
            MyDORVOTRO_Tools.FillDataTableFromDatabase(SQLCommand, RecDatatable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            return RecDatatable;
        }

        /// <summary>
        /// Off null or empty value
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public string IsNullOrEmptyFunction(string Value, string ReturnValueIfValueIsNullOrEmpty = "")
        {
            // Null and "" are replaced by the fallback, which defaults to "". White space alone
            // counts as a real value and is returned.
            if (string.IsNullOrEmpty(Value))
            {
                return ReturnValueIfValueIsNullOrEmpty;
            }
            return Value;
        }

        /// <summary>
        /// Set Setting
        /// </summary>
        /// <param name="SectionName"></param>
        /// <param name="KeyName"></param>
        /// <param name="Value"></param>
        /// <param name="OA_UsersID"></param>
        /// <param name="pActiveDatabase"></param>
        /// <param name="UseUserID"></param>
        public void SetSetting(string SectionName, string KeyName, string Value, DataBase pActiveDatabase, bool UseUserID = true)
        {
            // With UseUserID the setting is stored under the active user's ID; otherwise it is
            // stored under user ID 0.
            if (UseUserID)
            {
                MyDORVOTRO_Tools.SetSetting(SectionName, KeyName, Value, pActiveDatabase.OA_UsersID, pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.CommandTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
            }
            else
            {
                MyDORVOTRO_Tools.SetSetting(SectionName, KeyName, Value, 0, pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.CommandTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
            }
        }

        /// <summary>
        /// Get Setting Value 
        /// </summary>
        /// <param name="SectionName"></param>
        /// <param name="KeyName"></param>
        /// <param name="DefaultValue"></param>
        /// <param name="OA_UsersID"></param>
        /// <param name="pActiveDatabase"></param>
        /// <param name="CreateSettingIfNotExists"></param>
        /// <param name="UseUserID"></param>
        /// <returns></returns>
        public string GetSetting(string SectionName, string KeyName, string DefaultValue, DataBase pActiveDatabase, bool CreateSettingIfNotExists = true, bool UseUserID = true)
        {
            // Chooses the user ID the same way as SetSetting. DefaultValue and
            // CreateSettingIfNotExists are forwarded unchanged.
            if (UseUserID)
            {
                return MyDORVOTRO_Tools.GetSetting(SectionName, KeyName, pActiveDatabase.OA_UsersID, DefaultValue, pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.CommandTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans, CreateSettingIfNotExists);
            }
            else
            {
                return MyDORVOTRO_Tools.GetSetting(SectionName, KeyName, 0, DefaultValue, pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.CommandTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans, CreateSettingIfNotExists);
            }
        }

        /// <summary>
        /// Is Record Exists
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="WHERE_string"></param>
        /// <param name="pActiveDatabase"></param>
        /// <returns></returns>
        public bool IsRecordExists(string TableName, string WHERE_string, DataBase pActiveDatabase)
        {
            // WHERE_string is forwarded as written, so the caller supplies any quoting of values
            // inside it.
            return MyDORVOTRO_Tools.IsRecordExists(TableName, WHERE_string, pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans, pActiveDatabase.CommandTimeout);
        }

        /// <summary>
        /// Date Format of SQL connection
        /// </summary>
        /// <param name="DateInString"></param>
        /// <param name="pFormat"></param>
        /// <returns></returns>
        public DateTime DeformatDate(string DateInString, string pFormat)
        {
            // Reads fixed-width parts from DateInString at the positions where their tokens appear
            // in pFormat. With "dd.MM.yyyy" the day is read from index 0, the month from 3 and the
            // four-digit year from 6. The result stays DateTime.MinValue when the year, month or
            // day token is missing.
            DateTime DateInDate = System.DateTime.MinValue;
            int DayPart = 0;
            int MonthPart = 0;
            int YearPart = 0;
            int HourPart = 0;
            int MinutPart = 0;
            int SecondPart = 0;
            try
            {
                int Index = 0;
                // yyyy is searched before yy, because "yy" also matches inside "yyyy" and would
                // read only two of the four digits.
                Index = pFormat.IndexOf("yyyy");
                if (Index != -1)
                {
                    FillDatePart("yyyy", DateInString.Substring(Index, 4), ref DayPart, ref MonthPart, ref YearPart);
                }
                else
                {
                    Index = pFormat.IndexOf("yy");
                    if (Index != -1)
                    {
                        FillDatePart("yy", DateInString.Substring(Index, 2), ref DayPart, ref MonthPart, ref YearPart);
                    }
                    else
                    {
                        return DateInDate;
                    }
                }
                Index = pFormat.IndexOf("MM");
                if (Index != -1)
                {
                    FillDatePart("MM", DateInString.Substring(Index, 2), ref DayPart, ref MonthPart, ref YearPart);
                }
                else
                {
                    return DateInDate;
                }
                Index = pFormat.IndexOf("dd");
                if (Index != -1)
                {
                    FillDatePart("dd", DateInString.Substring(Index, 2), ref DayPart, ref MonthPart, ref YearPart);
                }
                else
                {
                    return DateInDate;
                }

                // Tokens are case-sensitive: hh, mm and ss are hours, minutes and seconds, while
                // MM is the month. A format written with HH finds no hour and leaves it at 0.
                Index = pFormat.IndexOf("hh");
                if (Index != -1)
                {
                    FillClockPart("hh", DateInString.Substring(Index, 2), ref HourPart, ref MinutPart, ref SecondPart);
                }
                else
                {
                    // Each missing clock part stores a date-only value first. If a later part then
                    // fails to parse, the method returns that date rather than MinValue.
                    DateInDate = new DateTime(YearPart, MonthPart, DayPart);
                }
                Index = pFormat.IndexOf("mm");
                if (Index != -1)
                {
                    FillClockPart("mm", DateInString.Substring(Index, 2), ref HourPart, ref MinutPart, ref SecondPart);
                }
                else
                {
                    DateInDate = new DateTime(YearPart, MonthPart, DayPart);
                }
                Index = pFormat.IndexOf("ss");
                if (Index != -1)
                {
                    FillClockPart("ss", DateInString.Substring(Index, 2), ref HourPart, ref MinutPart, ref SecondPart);
                }
                else
                {
                    DateInDate = new DateTime(YearPart, MonthPart, DayPart);
                }
                // Missing hour, minute or second parts count as 0 here. Any exception, such as a
                // string that is too short, non-digits or an impossible date, is caught and leaves
                // the last value assigned.
                DateInDate = new DateTime(YearPart, MonthPart, DayPart, HourPart, MinutPart, SecondPart);

            }
            catch
            {
                //Do Nothing
            }
            return DateInDate;
        }

        /// <summary>
        /// Returns date in date format for accounting
        /// </summary>
        /// <param name="pDate"></param>
        /// <param name="pFormat"></param>
        /// <returns></returns>
        public string FormatDate(DateTime pDate, string pFormat)
        {
            // Formats under en-US, so month and day names and the / and : separators come out in
            // that form whatever the thread culture is. The thread's culture is swapped for the
            // single ToString call and put back before returning.
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // The check compares culture names, so every other culture, other English ones
            // included, takes the switching path.
            if (culture.ToString() != "en-US")
            {
                System.Globalization.CultureInfo cultureEN = new System.Globalization.CultureInfo("en-US");
                System.Threading.Thread.CurrentThread.CurrentCulture = cultureEN;
                string Result = pDate.ToString(pFormat);
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                return Result;
            }
            else
            {
                return pDate.ToString(pFormat);
            }
        }

        /// <summary>
        /// Fill Date Part
        /// </summary>
        /// <param name="FormmtStr"></param>
        /// <param name="PartStr"></param>
        /// <param name="DayPart"></param>
        /// <param name="MonthPart"></param>
        /// <param name="YearPart"></param>
        private void FillDatePart(string FormmtStr, string PartStr, ref int DayPart, ref int MonthPart, ref int YearPart)
        {
            // int.Parse throws on a non-numeric part, and DeformatDate catches that.
            if (FormmtStr == "dd") { DayPart = int.Parse(PartStr); }
            if (FormmtStr == "MM") { MonthPart = int.Parse(PartStr); }
            if (FormmtStr == "yyyy") { YearPart = int.Parse(PartStr); }
            // A two-digit year is widened through the invariant Gregorian calendar's
            // two-digit-year window.
            if (FormmtStr == "yy") { YearPart = System.Globalization.CultureInfo.InvariantCulture.Calendar.ToFourDigitYear(int.Parse(PartStr)); }
        }
        /// <summary>
        /// Fill Clock Part
        /// </summary>
        /// <param name="FormmtStr"></param>
        /// <param name="PartStr"></param>
        /// <param name="HourPart"></param>
        /// <param name="MinutPart"></param>
        /// <param name="SecondPart"></param>
        private void FillClockPart(string FormmtStr, string PartStr, ref int HourPart, ref int MinutPart, ref int SecondPart)
        {
            // Same pattern for clock parts: each call sets only the part named by FormmtStr and
            // leaves the others as they were.
            if (FormmtStr == "hh") { HourPart = int.Parse(PartStr); }
            if (FormmtStr == "mm") { MinutPart = int.Parse(PartStr); }
            if (FormmtStr == "ss") { SecondPart = int.Parse(PartStr); }
        }

        /// <summary>
        /// Count of days
        /// </summary>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <returns></returns>
        public int DaysInMonth(int year, int month)
        {
            // DateTime.DaysInMonth accounts for leap years and throws for a month outside 1 to 12.
            return DateTime.DaysInMonth(year, month);
        }

        /// <summary>
        /// Workdays between Dates
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public int GetWorkDays(DateTime from, DateTime to)
        {
            // Counts days from 'from' up to but not including 'to', skipping Saturdays and
            // Sundays. Monday to the following Monday gives 5, and a 'to' on or before 'from'
            // gives 0. Public holidays are not excluded.
            var days = 0;

            // The loop keeps from's time of day. Monday 10:00 to Tuesday 12:00 counts 2 days,
            // while Monday 10:00 to Tuesday 08:00 counts 1.
            for (var date = from; date < to; date = date.AddDays(1))
            {
                if (date.DayOfWeek != DayOfWeek.Saturday &&
                    date.DayOfWeek != DayOfWeek.Sunday)
                    days++;
            }
            return days;
        }

        /// <summary>
        /// String to Decimal
        /// </summary>
        /// <param name="Number"></param>
        /// <returns></returns>
        public double GetDbl(string Number)
        {
            // Points in the text become the local separator before parsing, so "1.5" reads as one
            // and a half under a comma culture. The 8 is forwarded to the helper unchanged.
            return MyDORVOTRO_Tools.GetDoubleValue(Number.Replace(".", DecimalSeparator), 8);
        }

        /// <summary>
        /// String to Int
        /// </summary>
        /// <param name="Number"></param>
        /// <returns></returns>
        public int GetInt(string Number)
        {
            // Forwards the text to the helper's integer conversion unchanged.
            return MyDORVOTRO_Tools.GetIntValue(Number);
        }

        /// <summary>
        /// String to Boolean
        /// </summary>
        /// <param name="Number"></param>
        /// <returns></returns>
        public bool GetBool(string Number)
        {
            // Forwards the text to the helper's boolean conversion unchanged.
            return MyDORVOTRO_Tools.GetBooleanValue(Number);
        }

        /// <summary>
        /// GetValue
        /// </summary>
        /// <param name="FieldName"></param>
        /// <param name="TableName"></param>
        /// <param name="WHEREString"></param>
        /// <param name="pActiveDatabase"></param>
        /// <returns></returns>
        public string GetValue(string FieldName, string TableName, string WHEREString, DataBase pActiveDatabase)
        {
            // Looks up FieldName in TableName with the given WHERE text. This overload passes 0 as
            // the timeout, not the database's CommandTimeout.
            string Result = MyDORVOTRO_Tools.GetValue(FieldName, TableName, WHEREString, pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, 0, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
            return Result;
        }
        /// <summary>
        /// GetValue
        /// </summary>
        /// <param name="FieldName"></param>
        /// <param name="TableName"></param>
        /// <param name="WHEREString"></param>
        /// <param name="pActiveDatabase"></param>
        /// <returns></returns>
        public string GetValue(string SQLCommand, DataBase pActiveDatabase)
        {
            // Runs a whole SELECT and returns its single value as text, also passing 0 as the
            // timeout.
            return MyDORVOTRO_Tools.GetValue(SQLCommand, pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, 0, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
        }
        /// <summary>
        /// Round up
        /// </summary>
        /// <param name="Number"></param>
        /// <returns></returns>
        public string RoundUp(double Number, int RoundGrade = 0)
        {
            // Works on the number's text in the current culture. Without the separator, or with no
            // more than RoundGrade decimals, that text is returned unchanged.
            string Result = Number.ToString();
            int DecimalIndeks = 0;
            string AfterDecimal = "";
            try
            {
                // round whole number
                DecimalIndeks = Result.IndexOf(DecimalSeparator, 0);
                if (DecimalIndeks == -1)
                {
                    return Result;
                }
                AfterDecimal = Result.Substring(DecimalIndeks + 1);
                if (AfterDecimal.Length <= RoundGrade)
                {
                    return Result;
                }
                // Reads the first digit beyond RoundGrade. When it is 4, an ordinary Math.Round is
                // used. Otherwise one unit of the next decimal place is added first, so ties round
                // upward: with grade 1, 2.25 becomes 2.26 and then 2.3, where Math.Round's default
                // to-even rule would give 2.2.
                string R4 = AfterDecimal.Substring(RoundGrade, 1);
                if (R4 == "4")
                {
                    double PlusR4 = Math.Round(Number, RoundGrade);
                    Result = PlusR4.ToString();
                }
                else
                {
                    double PlusR4 = Math.Round(Number + 1 / (Math.Pow(10, RoundGrade + 1)), RoundGrade);
                    Result = PlusR4.ToString();
                }
                return Result;
            }
            catch
            {
            }
            // Any exception while handling the text makes the method return "0".
            return "0";
        }

        /// <summary>
        /// GetDataTableByRSItemCode
        /// </summary>
        /// <param name="RSItemCode"></param>
        /// <param name="ItemDT"></param>
        /// <param name="pActiveDatabase"></param>
        /// <returns></returns>
        public DataTable GetDataTableByRSItemCode(string RSItemCode, DataTable ItemDT, DataBase pActiveDatabase, int ExcludeID)
        {
            // Builds a TOP(1) query for the newest managerial entry whose ItemCode equals
            // RSItemCode, with quotes doubled. It skips entries of transaction ExcludeID and
            // entries without an item, and is limited to three transaction types identified by
            // GUID. The right joins add item, stock unit, account and transaction-type columns
            // under display names. Ordering by transaction date and then ID, both descending,
            // picks the latest entry and breaks ties by the higher ID.
            string SQL_String = "SELECT TOP(1) [OA_ManagerialEntries].[OA_ItemsID],[OA_ManagerialEntries].[OA_StockUnitsID],[OA_ManagerialEntries].[Item] AS [Seller item],[OA_ManagerialEntries].[Unit] AS [Seller unit],[OA_ManagerialEntries].[Amount],[OA_ManagerialEntries].[Price],[OA_ManagerialEntries].[Excise],[OA_ManagerialEntries].[ExciseRate],[OA_ManagerialEntries].[Quantity],[OA_ManagerialEntries].[VAT],[OA_ManagerialEntries].[VATRate],[OA_ManagerialEntries].[RSItemVATType],[OA_Items].[Code] AS [Item code],[OA_Items].[Name] AS [Item name],[OA_Items].[ItemType] AS [Item type],[OA_Items].[VATType] AS [VAT type],[OA_StockUnits].[Unit] AS [Stock unit],[OA_Accounts].[OA_AccountsID],[OA_Accounts].[Account],[OA_Transactions].[OA_TransactionsID],[OA_TransactionTypes].[Name] AS [Transaction type]" +
                         "FROM [OA_TransactionTypes] RIGHT JOIN ([OA_Transactions] RIGHT JOIN ([OA_Accounts] RIGHT JOIN ([OA_Items] RIGHT JOIN ([OA_StockUnits] RIGHT JOIN [OA_ManagerialEntries] ON [OA_StockUnits].[OA_StockUnitsID]=[OA_ManagerialEntries].[OA_StockUnitsID])" +
                         "ON [OA_Items].[OA_ItemsID]=[OA_ManagerialEntries].[OA_ItemsID])" +
                         "ON [OA_Accounts].[OA_AccountsID]=[OA_Items].[OA_AccountsID])" +
                         "ON [OA_Transactions].[OA_TransactionsID]=[OA_ManagerialEntries].[OA_TransactionsID])" +
                         "ON [OA_TransactionTypes].[OA_TransactionTypesID]=[OA_Transactions].[OA_TransactionTypesID]" +
                         "WHERE [OA_ManagerialEntries].[OA_ItemsID]>0 AND [OA_ManagerialEntries].[OA_ItemsID] IS NOT NULL " +
                         "AND [OA_ManagerialEntries].[OA_TransactionsID]<>" + ExcludeID.ToString() +
                         "AND [OA_ManagerialEntries].[ItemCode]=N'" + RSItemCode.Replace("'", "''") + "' " +
                         "AND [OA_TransactionTypes].[GUID] IN ('51FB3A8D-1B84-4668-B7F9-1F69D269E9B6','FD27857F-2AA4-45E6-9C51-C6DF6284D0B9','D535E216-9A2E-4049-AF77-70B03859F948') " +
                         " ORDER BY [OA_Transactions].[TransactionDate] DESC,[OA_Transactions].[OA_TransactionsID] DESC";
            // The caller's ItemDT is filled and returned as the same object, not a copy.
            MyDORVOTRO_Tools.FillDataTableFromDatabase(SQL_String, ItemDT, pActiveDatabase.DBCeConnection, pActiveDatabase.DBConnection, pActiveDatabase.ConnectionTimeout, pActiveDatabase.oCeTrans, pActiveDatabase.oTrans);
            return ItemDT;
        }

        #endregion DORVOTROTools helper

        #region Calculation helper

        /// <summary>
        /// String calculation
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string Calculate(string input)
        {
            // Evaluates a small expression language: numbers, + - * / ^, brackets, comparisons,
            // AND, OR, NOT and a single cond ? a : b. The input is normalised, checked, turned
            // into postfix and evaluated, and blank or rejected input gives "". For example,
            // "2+3*4" gives "14".
            if (string.IsNullOrWhiteSpace(input))
            {
                return "";
            }
            // Normalising must come before the check, because words such as AND and pairs such as
            // <= only become allowed characters once replaced by & and #.
            input = CastInputString(input);
            if (!CheckInputString(input))
            {
                return "";
            }
            bool IsLogical = false;
            // Without '?' the whole input is one expression.
            if (input.IndexOf('?') == -1)
            {
                input = GetExpression(input);
                double result = Counting(input, ref IsLogical);
                // The result is printed with the current culture, so a fractional result may use a
                // comma.
                string Result = result.ToString();
                if (IsLogical)
                {

                    // When any logical or comparison operator ran, the value prints as "true" for
                    // exactly 1 and "false" for anything else. "1<2" gives "true", while "(1<2)+1"
                    // evaluates to 2 and gives "false".
                    if (Result == "1")
                    {
                        return "true";
                    }
                    return "false";

                }
                return Result;
            }

            string ConditionStr = "", TrueStr = "", FalseStr = "";
            // Splitting fails, giving "", when any of the three parts has unequal numbers of
            // opening and closing brackets.
            if (!SplitInputString(input, ref ConditionStr, ref TrueStr, ref FalseStr))
            {
                return "";
            }

            // Each part becomes its own postfix string and is evaluated separately.
            ConditionStr = GetExpression(ConditionStr);
            TrueStr = GetExpression(TrueStr);
            FalseStr = GetExpression(FalseStr);

            //if condition true then TrueStr else FalseStr
            if (Counting(ConditionStr, ref IsLogical) == 1)
                return Counting(TrueStr, ref IsLogical).ToString();

            // Only a condition value of exactly 1 picks the first branch, so "2?5:7" gives "7".
            // Branch results are printed as numbers, never as true or false.
            return Counting(FalseStr, ref IsLogical).ToString();
        }
        private static string GetExpression(string input)
        {
            // Converts infix to postfix with an operator stack. Numbers go straight to the output
            // followed by a space, and operators wait on the stack until one of lower priority
            // arrives, so "2+3*4" becomes "2 3 4 * + ".
            string sPostfixNotation = "";
            Stack<char> stack = new Stack<char>();

            for (int i = 0; i < input.Length; i++)
            {
                if (IsDelimeter(input[i]))
                    continue;

                if (Char.IsDigit(input[i]))
                {
                    // A number runs until a space or an operator, so digits together with '.' or
                    // ',' form one token, which double.Parse reads later.
                    while (!IsDelimeter(input[i]) && !IsOperator(input[i]))
                    {
                        sPostfixNotation += input[i]; //сразу добавляем к выходной строке
                        i++; //переходим к следующему символу
                        if (i == input.Length) break;
                    }
                    sPostfixNotation += " ";
                    // The inner loop stopped on the character after the number. Stepping back lets
                    // the for loop's i++ land on it, so an operator right after a number is not
                    // skipped.
                    i--;
                }

                else if (IsOperator(input[i])) //если символ - оператор
                {
                    if (input[i] == '(')
                        stack.Push(input[i]);

                    else if (input[i] == ')')
                    {
                        // A closing bracket moves operators to the output until the matching '('
                        // is popped and dropped. Stack.Pop throws when the stack empties with no
                        // '(' waiting.
                        char sTemp = stack.Pop();

                        while (sTemp != '(')
                        {
                            sPostfixNotation += sTemp.ToString() + ' ';
                            sTemp = stack.Pop();
                        }
                    }

                    else
                    {
                        // Operators of equal or higher priority leave first, so equal operators
                        // run left to right. "8-3-2" becomes "8 3 - 2 -", which is 3, and 2^3^2 is
                        // (2^3)^2 = 64. '(' has priority 0, so nothing pops past it.
                        while (stack.Count > 0 && GetPriority(input[i]) <= GetPriority(stack.Peek()))
                            sPostfixNotation += stack.Pop().ToString() + " ";

                        stack.Push(char.Parse(input[i].ToString()));
                    }
                }
            }

            // Operators still waiting are appended last, top of the stack first.
            while (stack.Count > 0)
                sPostfixNotation += stack.Pop() + " ";

            return sPostfixNotation;
        }
        private static double Counting(string input, ref bool IsLogical)
        {
            // Evaluates postfix text with a value stack. A number is pushed; a binary operator
            // pops the right operand a, then the left operand b, and pushes the result; '!' pops
            // only a.
            double result = 0;//результат вычисления
            Stack<double> temp = new Stack<double>();

            for (int i = 0; i < input.Length; i++) //для каждого символа в строке
            {
                //если символ - цифра, то читаем все число и записываем на вершину стека
                if (Char.IsDigit(input[i]))
                {
                    string a = "";

                    while (!IsDelimeter(input[i]) && !IsOperator(input[i])) //пока не разделитель
                    {
                        a += input[i]; //добавляем
                        i++;
                        if (i == input.Length) break;
                    }

                    // double.Parse reads the token with the current culture.
                    temp.Push(double.Parse(a)); //записываем в стек
                    i--;
                }
                else if (IsOperator(input[i])) //если символ - оператор
                {

                    double a = 0, b = 0;
                    bool IsFalse_a = false, IsFalse_b = false;
                    a = temp.Pop();//берём два последних значения из стека
                    // IsFalse_a and IsFalse_b are true when the operand is non-zero, which is when
                    // it counts as logically true.
                    IsFalse_a = (a != 0);

                    if (input[i] != '!')
                    {
                        b = temp.Pop();
                        IsFalse_b = (b != 0);
                    }
                    switch (input[i]) //выполняем операцию
                    {
                        // b is the left operand, so "8 3 -" gives 8 - 3 = 5.
                        case '+': result = b + a; break;
                        case '-': result = b - a; break;
                        case '*': result = b * a; break;
                        // Division by zero gives 0 instead of infinity.
                        case '/': result = (a == 0 ? 0 : b / a); break;
                        // Math.Pow's result is passed through string conversion in both directions
                        // before it is stored.
                        case '^': result = Double.Parse(Math.Pow(Double.Parse(b.ToString()), Double.Parse(a.ToString())).ToString()); break;
                        // Logical and comparison operators push 1 or 0 and mark the result as
                        // logical for Calculate. After CastInputString, '#' stands for <= and '$'
                        // for >=.
                        case '|': result = (IsFalse_b || IsFalse_a) ? 1 : 0; IsLogical = true; break;
                        case '&': result = (IsFalse_b && IsFalse_a) ? 1 : 0; IsLogical = true; break;
                        // NOT turns 0 into 1 and any non-zero value into 0.
                        case '!': result = (IsFalse_a) ? 0 : 1; IsLogical = true; break;
                        case '<': result = (b < a) ? 1 : 0; IsLogical = true; break;
                        case '>': result = (b > a) ? 1 : 0; IsLogical = true; break;
                        case '=': result = (b == a) ? 1 : 0; IsLogical = true; break;
                        case '#': result = (b <= a) ? 1 : 0; IsLogical = true; break;
                        case '$': result = (b >= a) ? 1 : 0; IsLogical = true; break;
                    }
                    temp.Push(result);//результат вычисления записываем обратно в стек
                }
            }

            // The top of the stack is the answer. An empty postfix string makes Peek throw, and
            // "()" is one input that leads there.
            return temp.Peek();
        }
        private static bool IsDelimeter(char c)
        {
            // Only the space character separates tokens.
            if ((" ".IndexOf(c) != -1))
                return true;
            return false;
        }
        private static bool IsOperator(char с)
        {
            // Brackets count as operators here, which stops number reading at them; letters are
            // neither, so they would be read into a number token.
            if (("^+-/*()!|&<>=#$".IndexOf(с) != -1))
                return true;
            return false;
        }
        private static byte GetPriority(char s)
        {
            // Higher numbers bind tighter: ^, then * and /, then + and -, then comparisons, then
            // NOT, AND, and OR last. NOT ranks below comparisons, so "NOT 1<2" becomes "1 2 < !"
            // and means NOT (1<2).
            switch (s)
            {
                case '(': return 0;
                case ')': return 1;
                case '|': return 2;
                case '&': return 3;
                case '!': return 4;
                case '<':
                case '>':
                case '=':
                case '#':
                case '$': return 5;
                case '+':
                case '-': return 6;
                case '*':
                case '/': return 7;
                case '^': return 8;
                default: return 9;
            }
        }

        private static bool CheckInputString(string input)
        {
            // заполнить массив возможных знаков в выражении
            char[] MathSymbols = new char[] { '!', '#', '$', '^', '&', '*', '(', ')', '-', '=', '+', '|', ':', '<', '>', '?', ',', '.', '/', '1', '2', '3', '4', '5', '6', '7', '8', '9', '0' };
            // Every character must be a digit or one of the listed symbols, so letters left after
            // CastInputString are rejected; "XOR" becomes "X|" and fails on X.
            for (int i = 0; i < input.Length; i++)
            {
                //если не встречается среди известных символов - что-то не так
                if (input[i].ToString().IndexOfAny(MathSymbols) == -1)
                    return false;
            }
            // проверка на наличие скобок
            int numberOfBrackets = input.Split(new char[] { '(' }).Length;
            if (numberOfBrackets != input.Split(new char[] { ')' }).Length)
                return false;

            return true;
        }

        private static string CastInputString(string input)
        {
            // Upper-cases the text and maps OR, AND and NOT to |, & and !, and <= and >= to # and
            // $. This happens before spaces are removed, so a pair written "< =" is not mapped. A
            // minus right after (, ?, :, <, >, =, # or $ gets a 0 in front and becomes binary, so
            // "(-3)" turns into "(0-3)".
            string result = input.ToUpper()
                                 .Replace("OR", "|")
                                 .Replace("AND", "&")
                                 .Replace("NOT", "!")
                                 .Replace("<=", "#")
                                 .Replace(">=", "$")
                                 .Replace(" ", "")
                                 .Replace("(-", "(0-")
                                 .Replace("?-", "?0-")
                                 .Replace(":-", ":0-")
                                 .Replace("<-", "<0-")
                                 .Replace(">-", ">0-")
                                 .Replace("=-", "=0-")
                                 .Replace("#-", "#0-")
                                 .Replace("$-", "$0-")
                                 .Replace(" ", "");
            // A leading minus gets the same treatment: "-5+2" becomes "0-5+2", which is -3.
            // Calculate's blank check means the string is never empty here.
            if (result[0] == '-')
                result = "0" + result;
            return result;
        }

        private static bool SplitInputString(string input, ref string ConditionStr, ref string TrueStr, ref string FalseStr)
        {

            // The condition is the text before the first '?'. The true part lies between that '?'
            // and the first ':', and the false part is everything after the first ':'. "1>0?5:7"
            // splits into "1>0", "5" and "7", and each part must have as many '(' as ')'.
            ConditionStr = input.Substring(0, input.IndexOf('?')).Trim();
            int numberOfBrackets = ConditionStr.Split(new char[] { '(' }).Length;
            if (numberOfBrackets != ConditionStr.Split(new char[] { ')' }).Length) return false;
            TrueStr = input.Substring(input.IndexOf('?') + 1, input.IndexOf(':') - input.IndexOf('?') - 1).Trim();
            int numberOfBrackets1 = TrueStr.Split(new char[] { '(' }).Length;
            if (numberOfBrackets1 != TrueStr.Split(new char[] { ')' }).Length) return false;
            FalseStr = input.Substring(input.IndexOf(':') + 1).Trim();
            int numberOfBrackets2 = FalseStr.Split(new char[] { '(' }).Length;
            if (numberOfBrackets2 != FalseStr.Split(new char[] { ')' }).Length) return false;

            return true;
        }

        #endregion Calculation helper

        #region Database functons
        /// <summary>
        /// DBBeginTransaction
        /// </summary>
        /// <param name="ActiveDatabase"></param>
        public void DBBeginTransaction(DataBase ActiveDatabase)
        {
            // The new transaction objects are written back into the DataBase's oCeTrans and oTrans
            // through ref, so later calls passing the same DataBase run inside that transaction.
            MyDORVOTRO_Tools.DB_BeginTransaction(ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
        }
        /// <summary>
        /// DBBRollbackTransaction
        /// </summary>
        /// <param name="ActiveDatabase"></param>
        public void DBRollbackTransaction(DataBase ActiveDatabase)
        {
            // Passes a fixed false as the first argument, where DBTableAddNewRecord passes the
            // flag it received when beginning its own transaction. The transaction fields go by
            // ref so the helper can update them.
            MyDORVOTRO_Tools.DB_RollbackTransaction(false, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
        }
        /// <summary>
        /// DBBCommitTransaction
        /// </summary>
        /// <param name="ActiveDatabase"></param>
        public void DBCommitTransaction(DataBase ActiveDatabase)
        {
            // Same argument pattern as the rollback above.
            MyDORVOTRO_Tools.DB_CommitTransaction(false, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
        }
        /// <summary>
        /// DBTableFieldExists
        /// </summary>
        /// <param name="ActiveDatabase"></param>
        /// <param name="TableName"></param>
        /// <param name="FieldName"></param>
        /// <returns></returns>
        public bool DBTableFieldExists(DataBase ActiveDatabase, string TableName, string FieldName)
        {
            // Counts matching rows in INFORMATION_SCHEMA.COLUMNS, with both names quoted as
            // literals and quotes doubled; any non-zero count means the column exists. The table
            // name is not schema-qualified, so a same-named table in any schema also matches.
            int Count = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE table_name = '" + TableName.Replace("'", "''") + "' AND column_name = '" + FieldName.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
            if (Count != 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// DBTableAddNewRecord
        /// </summary>
        /// <param name="ActiveDatabase"></param>
        /// <param name="ColumnName"></param>
        /// <param name="TableName"></param>
        /// <param name="ColumnType"></param>
        /// <param name="TypeLenght"></param>
        /// <param name="TypeScale"></param>
        /// <param name="ColumnAllowNulls"></param>
        /// <param name="ColumnDefault"></param>
        /// <returns></returns>
        public bool DBTableAddField(DataBase ActiveDatabase, string TableName, string ColumnName, string ColumnType = "nvarchar", string TypeLenght = "50", string TypeScale = "", bool ColumnAllowNulls = true, string ColumnDefault = " ")
        {
            // Builds ALTER TABLE ... ADD with bracketed names, doubling any ']', then appends
            // type, length and scale, default and nullability as text. The defaults give "ALTER
            // TABLE [T] ADD [C] nvarchar(50) NULL"; "decimal", "18", "2", false and "0" give "...
            // decimal(18,2) DEFAULT 0 NOT NULL". An empty length drops the brackets, and a single
            // space as default means no DEFAULT clause. No action log is requested.
            MyDORVOTRO_Tools.RunSQLCommand("ALTER TABLE [" + TableName.Replace("]", "]]") + "] ADD [" + ColumnName.Replace("]", "]]") + "] " + ColumnType + (TypeLenght == "" ? "" : "(" + (TypeScale == "" ? TypeLenght + ")" : TypeLenght + "," + TypeScale + ")")) + (ColumnDefault == " " ? " " : " DEFAULT " + ColumnDefault + " ") + (ColumnAllowNulls ? "NULL" : "NOT NULL"), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, false, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, 0, "", "", 0);
            // Success is judged by the helper's ErrorNumber after the call, not by a return value;
            // a failure is recorded on the DataBase as a warning.
            if (MyDORVOTRO_Tools.ErrorNumber != 0)
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Warning, "OA_BusinessObject", "Tools", "DBTableAddField", "OA_BusinessObject", 0);
                return false;
            }
            return true;
        }

        /// <summary>
        /// DBTableAddNewRecord
        /// </summary>
        /// <param name="ActiveDatabase"></param>
        /// <param name="TableName"></param>
        /// <param name="IDFieldName"></param>
        /// <returns></returns>
        public int DBTableAddNewRecord(DataBase ActiveDatabase, string TableName, string IDFieldName, string DefaultFieldName)
        {
            // Describes a one-table save: an in-memory table with only the ID column and one row
            // whose ID is null, the target table and ID field, a WHERE comparing the ID with 0,
            // and the table name as permission view. The save runs inside a transaction begun
            // here, and the new ID is read back from that row after commit.
            DORVOTRO_Tools.SaveDataToDatabasestruct[] SaveDataToDatabaseStruct = new DORVOTRO_Tools.SaveDataToDatabasestruct[1];
            DataTable[] SaveDataToDatabaseDT = new DataTable[1];
            SaveDataToDatabaseDT[0] = new DataTable();
            SaveDataToDatabaseDT[0].Columns.Add(IDFieldName, typeof(int));
            DataRow NewRow = SaveDataToDatabaseDT[0].NewRow();
            SaveDataToDatabaseDT[0].Rows.Add(NewRow);
            SaveDataToDatabaseStruct[0].TableName = TableName;
            SaveDataToDatabaseStruct[0].ID_FieldName = IDFieldName;
            SaveDataToDatabaseStruct[0].WHERE_String = "WHERE " + IDFieldName + " = 0";
            SaveDataToDatabaseStruct[0].ViewForPermission = TableName;
            bool transactionStarted = false;
            int NewOrEditedRecID = 0;
            // transactionStarted is set by this call and passed unchanged to the commit or
            // rollback below.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref transactionStarted, ActiveDatabase.isDBCompactEdition, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);
            // Permissions are set for struct slot 0, the only slot in the array.
            ActiveDatabase.SetViewPermissionForStruct(0, SaveDataToDatabaseStruct);
            bool Saved = MyDORVOTRO_Tools.SaveOneToManyDataToDatabase(0, ref NewOrEditedRecID, -1, DefaultFieldName, SaveDataToDatabaseStruct, SaveDataToDatabaseDT, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID, "OA_BusinessObject.Tools");
            if (!Saved)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(transactionStarted, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "Update", "DORVOTRO_Administrate", 0);
                // On a failed save the transaction is rolled back, the error recorded, and
                // NewOrEditedRecID returned as the save left it.
                return NewOrEditedRecID;
            }
            MyDORVOTRO_Tools.DB_CommitTransaction(transactionStarted, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            // The returned ID comes from the in-memory row's ID column, not from NewOrEditedRecID.
            NewOrEditedRecID = MyDORVOTRO_Tools.GetIntValue(SaveDataToDatabaseDT[0].Rows[0][IDFieldName].ToString());
            return NewOrEditedRecID;
        }
        /// <summary>
        /// DBTableDeleteRecord
        /// </summary>
        /// <param name="ActiveDatabase"></param>
        /// <param name="TableName"></param>
        /// <param name="IDFieldName"></param>
        /// <param name="IDValue"></param>
        /// <returns></returns>
        public bool DBTableDeleteRecord(DataBase ActiveDatabase, string TableName, string IDFieldName, int IDValue)
        {
            // Deletes by ID, with bracketed names (any ']' doubled) and the integer ID, passing
            // the DataBase's action-log flag together with the table name and ID for the log.
            MyDORVOTRO_Tools.RunSQLCommand("DELETE [" + TableName.Replace("]", "]]") + "] WHERE [" + IDFieldName.Replace("]", "]]") + "]=" + IDValue, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.OA_UsersID, "OA_BusinessObject.Tools", TableName, IDValue);
            // As in DBTableAddField, the outcome is judged by ErrorNumber, and a failure is
            // recorded as a warning.
            if (MyDORVOTRO_Tools.ErrorNumber != 0)
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Warning, "OA_BusinessObject", "Tools", "DBTableAddField", "OA_BusinessObject", 0);
                return false;
            }
            return true;
        }

        /// <summary>
        /// SQLDate
        /// </summary>
        /// <param name="SourceDate"></param>
        /// <returns></returns>
        public string SQLDate(DateTime SourceDate)
        {
            // Formatting of the date as SQL text is left entirely to the helper.
            return MyDORVOTRO_Tools.SQLDate(SourceDate);
        }

        /// <summary>
        /// SQLDateTime
        /// </summary>
        /// <param name="SourceDate"></param>
        /// <param name="isDBCompactEdition"></param>
        /// <returns></returns>
        public string SQLDateTime(DateTime SourceDate, bool isDBCompactEdition = true)
        {
            // The compact-edition flag defaults to true when the caller omits it.
            return MyDORVOTRO_Tools.SQLDateTime(SourceDate, isDBCompactEdition);
        }

        /// <summary>
        /// SQLNumber
        /// </summary>
        /// <param name="SourceNumber"></param>
        /// <returns></returns>
        public string SQLNumber(string SourceNumber)
        {
            return MyDORVOTRO_Tools.SQLNumber(SourceNumber);
        }

        /// <summary>
        /// SQLBoolean
        /// </summary>
        /// <param name="SourceBoolean"></param>
        /// <returns></returns>
        public string SQLBoolean(bool SourceBoolean)
        {
            // Booleans become the literals 1 and 0 for use in SQL text.
            if (SourceBoolean)
            {
                return "1";
            }
            return "0";
        }

        #endregion

        #region Move Account Transaction Up/Down

        /// <summary>
        /// Move Transaction Up
        /// </summary>
        /// <param name="ActiveDatabase"></param>
        /// <param name="ListDataTable"></param>
        /// <param name="CurrenctIndex"></param>
        /// <param name="WarningText"></param>
        /// <returns></returns>
        public bool MoveTransactionUp(DataBase ActiveDatabase, DataTable ListDataTable, int CurrenctIndex, ref string WarningText)
        {
            try
            {
                // Moving up swaps the transaction with the nearest earlier row of another
                // transaction on the same day. The moved one takes that row's timestamp, the other
                // gets it plus one second, and later same-day rows are then pushed so none sorts
                // before the pair. The list needs OA_TransactionsID, a DateTime "Transaction date"
                // and SortType columns.
                WarningText = "";
                int TransactionID = MyDORVOTRO_Tools.GetIntValue(ListDataTable.Rows[CurrenctIndex]["OA_TransactionsID"].ToString());
                DateTime TransactionDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)ListDataTable.Rows[CurrenctIndex]["Transaction date"], true);
                // This starting value is replaced by UpdatePreviuosTransaction once it finds a row
                // to swap with.
                DateTime NewDate = TransactionDate.AddSeconds(1);
                int PreviuosTransactionsID = 0;
                // False with an empty WarningText means no earlier row of another transaction with
                // SortType 1 was found, or a write failed. A filled WarningText means the nearest
                // such row lies on another day.
                if (!UpdatePreviuosTransaction(ActiveDatabase, ListDataTable, CurrenctIndex, TransactionID, ref NewDate, ref PreviuosTransactionsID, ref WarningText))
                {
                    return false;
                }
                // NewDate now holds the earlier transaction's new time, its old time plus one
                // second. If A, B and C are all at 10:00:00 in that order, moving B up sets B to
                // 10:00:00 and A to 10:00:01. C, being earlier than 10:00:01, is then moved to
                // 10:00:01.
                if (!UpdateNextTransactions(ActiveDatabase, ListDataTable, CurrenctIndex, PreviuosTransactionsID, TransactionID, NewDate))
                {
                    return false;
                }
            }
            catch
            {
            }
            return true;
        }

        /// <summary>
        /// Move Transactions Down
        /// </summary>
        /// <param name="ActiveDatabase"></param>
        /// <param name="ListDataTable"></param>
        /// <param name="CurrenctIndex"></param>
        /// <param name="WarningText"></param>
        /// <returns></returns>
        public bool MoveTransactionDown(DataBase ActiveDatabase, DataTable ListDataTable, int CurrenctIndex, ref string WarningText)
        {
            try
            {
                WarningText = "";
                int TransactionID = MyDORVOTRO_Tools.GetIntValue(ListDataTable.Rows[CurrenctIndex]["OA_TransactionsID"].ToString());
                DateTime TransactionDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)ListDataTable.Rows[CurrenctIndex]["Transaction date"], true);
                // NewDate starts as the row's own time, which the date-mismatch warning displays.
                DateTime NewDate = TransactionDate;
                int NextRowIndex = 0;
                int LowerTransactionID = 0;
                // Swaps with the nearest later row of another transaction: that transaction takes
                // the current timestamp, and the current one gets it plus one second. NewDate
                // returns that time, together with the row index and ID of the swapped
                // transaction.
                if (!GetDateFromNextTransaction(ActiveDatabase, ListDataTable, CurrenctIndex, TransactionID, TransactionDate, ref NewDate, ref NextRowIndex, ref LowerTransactionID, ref WarningText))
                {
                    return false;
                }
                // Scanning continues after the swapped row, raising same-day rows that are earlier
                // than the current transaction's new time up to it.
                if (!UpdateNextTransactions(ActiveDatabase, ListDataTable, NextRowIndex, LowerTransactionID, TransactionID, NewDate))
                {
                    return false;
                }
            }
            catch
            {
            }
            return true;
        }

        /// <summary>
        /// Update Next Transactions
        /// </summary>
        /// <param name="ActiveDatabase"></param>
        /// <param name="ListDataTable"></param>
        /// <param name="CurrenctIndex"></param>
        /// <param name="TransactionID"></param>
        /// <param name="HigherTransactionID"></param>
        /// <param name="NewDate"></param>
        /// <returns></returns>
        private bool UpdateNextTransactions(DataBase ActiveDatabase, DataTable ListDataTable, int CurrenctIndex, int UpperTransactionsID, int LowerTransactionsID, DateTime NewDate)
        {
            // Walks forward from the row after CurrenctIndex and stops at the first row whose
            // SortType is not "1" or whose day differs from NewDate. Times are read from
            // ListDataTable, which still holds the values from before this move, because
            // SetTransactionDate changes only the database.
            for (int i = CurrenctIndex + 1; i < ListDataTable.Rows.Count; i++)
            {
                if (ListDataTable.Rows[i]["SortType"].ToString() != "1")
                {
                    break;
                }
                if (NewDate.Date != MyDORVOTRO_Tools.GetDateTimeValue((DateTime)ListDataTable.Rows[i]["Transaction date"], true).Date)
                {
                    break;
                }
                // Rows of the two swapped transactions are skipped, since both already have their
                // new times.
                if (MyDORVOTRO_Tools.GetIntValue(ListDataTable.Rows[i]["OA_TransactionsID"].ToString()) == UpperTransactionsID || MyDORVOTRO_Tools.GetIntValue(ListDataTable.Rows[i]["OA_TransactionsID"].ToString()) == LowerTransactionsID)
                {
                    continue;
                }
                // A row earlier than NewDate would now sort before the swapped pair, so it is
                // given NewDate itself.
                if (MyDORVOTRO_Tools.GetDateTimeValue((DateTime)ListDataTable.Rows[i]["Transaction date"], true) < NewDate) // Move down
                {
                    if (!SetTransactionDate(ActiveDatabase, MyDORVOTRO_Tools.GetIntValue(ListDataTable.Rows[i]["OA_TransactionsID"].ToString()), NewDate))
                    {
                        return false;
                    }
                    continue;
                }
                // Rows equal to NewDate are left alone. A later row directly after the start row
                // ends the scan.
                if (MyDORVOTRO_Tools.GetDateTimeValue((DateTime)ListDataTable.Rows[i]["Transaction date"], true) != NewDate)
                {
                    if (i == CurrenctIndex + 1)
                    {
                        break;
                    }
                    else
                    {
                        // Further down, the scan recurses from this row with NewDate plus one
                        // second, but only when the start row's listed time equals that value;
                        // otherwise it stops.
                        DateTime UpdateNewDate = NewDate.AddSeconds(1);
                        if (MyDORVOTRO_Tools.GetDateTimeValue((DateTime)ListDataTable.Rows[CurrenctIndex]["Transaction date"], true) != UpdateNewDate) // Move down update
                        {
                            break;
                        }
                        if (!UpdateNextTransactions(ActiveDatabase, ListDataTable, i, UpperTransactionsID, LowerTransactionsID, UpdateNewDate))
                        {
                            return false;
                        }
                    }

                }
            }

            return true;
        }
        /// <summary>
        /// Update Previuos Transactions
        /// </summary>
        /// <param name="ActiveDatabase"></param>
        /// <param name="ListDataTable"></param>
        /// <param name="CurrenctIndex"></param>
        /// <param name="TransactionID"></param>
        /// <param name="NewDate"></param>
        /// <param name="PreviuosTransactionsIndex"></param>
        /// <param name="PreviuosTransactionsID"></param>
        /// <returns></returns>
        private bool UpdatePreviuosTransaction(DataBase ActiveDatabase, DataTable ListDataTable, int CurrenctIndex, int TransactionID, ref DateTime NewDate, ref int PreviuosTransactionsID, ref string WarningText)
        {
            // Walks backward over rows with SortType "1", skipping rows of the same transaction,
            // and acts on the first row belonging to another transaction.
            for (int i = CurrenctIndex - 1; i >= 0; i--)
            {
                if (ListDataTable.Rows[i]["SortType"].ToString() != "1")
                {
                    break;
                }
                if (MyDORVOTRO_Tools.GetIntValue(ListDataTable.Rows[i]["OA_TransactionsID"].ToString()) != TransactionID)
                {
                    if (NewDate.Date != MyDORVOTRO_Tools.GetDateTimeValue((DateTime)ListDataTable.Rows[i]["Transaction date"], true).Date)
                    {
                        // The move is allowed only within one day. Otherwise the warning shows
                        // both dates and nothing is written.
                        WarningText = "<T>Moving entries enable within one date.</T> \n[<d>" + NewDate.ToString("yyyy-MM-dd") + "</d>] <> [<d>" + MyDORVOTRO_Tools.GetDateTimeValue((DateTime)ListDataTable.Rows[i]["Transaction date"], true).Date.ToString("yyyy-MM-dd") + "</d>]";
                        return false;
                    }
                    PreviuosTransactionsID = MyDORVOTRO_Tools.GetIntValue(ListDataTable.Rows[i]["OA_TransactionsID"].ToString());
                    NewDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)ListDataTable.Rows[i]["Transaction date"], true);
                    // The moved transaction takes the earlier one's exact timestamp and the
                    // earlier one gets one second more, which reverses their order. NewDate is
                    // left at that later time for the caller.
                    if (!SetTransactionDate(ActiveDatabase, TransactionID, NewDate))
                    {
                        return false;
                    }
                    NewDate = NewDate.AddSeconds(1);
                    if (!SetTransactionDate(ActiveDatabase, PreviuosTransactionsID, NewDate))
                    {
                        return false;
                    }
                    return true;
                }

            }
            // Reaching the top of the list, or a row of another SortType, without finding a
            // candidate gives false with no warning.
            return false;
        }
        private bool GetDateFromNextTransaction(DataBase ActiveDatabase, DataTable ListDataTable, int CurrenctIndex, int TransactionID, DateTime TransactionDate, ref DateTime NewDate, ref int NextRowIndex, ref int LowerTransactionsID, ref string WarningText)
        {
            // Mirrors UpdatePreviuosTransaction while walking forward: the first later row of
            // another transaction on the same day is swapped with the current one.
            for (int i = CurrenctIndex + 1; i < ListDataTable.Rows.Count; i++)
            {
                if (ListDataTable.Rows[i]["SortType"].ToString() != "1")
                {
                    break;
                }
                if (MyDORVOTRO_Tools.GetIntValue(ListDataTable.Rows[i]["OA_TransactionsID"].ToString()) != TransactionID)
                {
                    if (TransactionDate.Date != MyDORVOTRO_Tools.GetDateTimeValue((DateTime)ListDataTable.Rows[i]["Transaction date"], true).Date)
                    {
                        // The warning shows NewDate, which still equals the current row's time at
                        // this point.
                        WarningText = "<T>Moving entries enable within one date.</T> \n[<d>" + NewDate.ToString("yyyy-MM-dd") + "</d>] <> [<d>" + MyDORVOTRO_Tools.GetDateTimeValue((DateTime)ListDataTable.Rows[i]["Transaction date"], true).Date.ToString("yyyy-MM-dd") + "</d>]";
                        return false;
                    }
                    NextRowIndex = i;
                    LowerTransactionsID = MyDORVOTRO_Tools.GetIntValue(ListDataTable.Rows[i]["OA_TransactionsID"].ToString());
                    // The next transaction takes the current row's timestamp, then the current
                    // transaction gets that time plus one second. A current row at 10:00:00 and a
                    // next one at 10:00:05 end as next at 10:00:00 and current at 10:00:01.
                    NewDate = MyDORVOTRO_Tools.GetDateTimeValue((DateTime)ListDataTable.Rows[CurrenctIndex]["Transaction date"], true);
                    if (!SetTransactionDate(ActiveDatabase, MyDORVOTRO_Tools.GetIntValue(ListDataTable.Rows[i]["OA_TransactionsID"].ToString()), NewDate))
                    {
                        return false;
                    }
                    NewDate = TransactionDate.AddSeconds(1);
                    if (!SetTransactionDate(ActiveDatabase, MyDORVOTRO_Tools.GetIntValue(ListDataTable.Rows[CurrenctIndex]["OA_TransactionsID"].ToString()), NewDate))
                    {
                        return false;
                    }
                    return true;
                }
            }
            // If the list ends or the SortType changes before a candidate is found, the result is
            // false with no warning.
            return false;
        }
        private bool SetTransactionDate(DataBase ActiveDatabase, int TransactionsID, DateTime NewDate)
        {
            // Writes one transaction's date as the helper's SQL date-time text, always asking for
            // an action-log entry under "AccountStatement" with the transaction ID.
            if (!MyDORVOTRO_Tools.RunSQLCommand("Update [OA_Transactions] SET [TransactionDate]=" + MyDORVOTRO_Tools.SQLDateTime(NewDate, true) + " WHERE [OA_TransactionsID]=" + TransactionsID, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, true, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans, ActiveDatabase.OA_UsersID, "AccountStatement", "OA_Transactions", TransactionsID))
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can run command!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "SetTransactionDate", "DORVOTRO_Accounting", 0);
                // After the failure is recorded on the DataBase, the helper's error state is
                // cleared. Later checks of ErrorNumber, such as the one in DBTableAddField,
                // therefore do not see this failure.
                MyDORVOTRO_Tools.ClearError();
                return false;
            }
            return true;
        }
        #endregion Move Account Transaction Up/Down



    }

}

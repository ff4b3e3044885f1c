/*
 * Keeps a journal entry row's quantity, stock, register-rate and availability columns consistent
 * with each other, and resolves cash-flow and related-entry references for a transaction's
 * entries. The setters take the typed value as a string plus the DataRow. They run shared checks
 * (stock account, cost centre, negative value) and stop with false on the first failure. Otherwise
 * they write the derived columns and call CalculateAmountByStockValues so amounts follow the new
 * stock. Stock is normally quantity times Stock register rate; when stock is typed directly, the
 * rate is back-computed as stock divided by quantity, and most setters zero the opposite
 * debit/credit side. Errors are logged through ActiveDatabase.ErrorAdd with a location suffix from
 * TransactionsID_AndEntryIndexMessage.
 */
using System;
using System.Linq;
using System.Data;
using GalmeBex;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;


namespace OA_BusinessObject
{
    public partial class Transaction
    {
        /// <summary>Set value to row data </summary>
        /// <returns>Return false if method fault, otherwice returns true.</returns>
        private bool SetDebitquantity(string NewValue, DataRow CurrentRow)
        {
            // The Debit quantity column is never written in this method, so reading it further
            // down gives the value the row held before this call.
            double XNewValue;

            // The setters in this file set the shared SecondSetValue flag before doing any other
            // work.
            SecondSetValue = true;
            // An empty string or the literal "0" returns before any validation: debit stock and
            // availability are zeroed and amounts recomputed, so clearing a quantity cannot fail.
            // A string such as "0.00" does not match here and goes through the checks instead.
            if (NewValue == "0" || NewValue == "")
            {
                CurrentRow["Debit stock"] = 0;
                CurrentRow["Debit stock available"] = 0;
                CalculateAmountByStockValues(CurrentRow);
                return (true);
            }
            // Checks run in a fixed order: stock account, then cost centre, then sign. Any failure
            // returns false before the row is touched.
            if (CheckStockAccont(NewValue, CurrentRow, "Debit quantity") == false)
                return (false);
            if (CheckCostCentre(NewValue, CurrentRow, "SetDebitquantity") == false)
                return (false);
            else
            {
                XNewValue = MyDORVOTRO_Tools.GetDoubleValue(NewValue, 8);
                if (CheckMinusValue(XNewValue, "SetDebitquantity", CurrentRow) == false)
                    return (false);
                // Reached by input that parses to zero but is not the literal "0". Stock is
                // cleared only when the row already holds a nonzero debit quantity, and unlike the
                // early-exit branch, amounts are not recomputed here.
                if (XNewValue == 0)
                {
                    if (MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit quantity"].ToString(), 8) != 0)
                    {
                        CurrentRow["Debit stock"] = 0;
                        CurrentRow["Debit stock available"] = 0;
                    }
                    return (true);
                }
                // A nonzero debit quantity wipes the credit quantity, stock and availability, so
                // the entry carries stock in one direction only.
                CurrentRow["Credit quantity"] = 0;
                CurrentRow["Credit stock"] = 0;
                CurrentRow["Credit stock available"] = 0;
                // Stock is quantity times rate, rounded to 8 decimals. For example, 5 units at a
                // rate of 2.5 give Debit stock 12.5.
                CurrentRow["Debit stock"] = System.Math.Round(XNewValue * MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Stock register rate"].ToString(), 8), 8);
                // Availability starts equal to the full debit stock.
                CurrentRow["Debit stock available"] = CurrentRow["Debit stock"];
                CalculateAmountByStockValues(CurrentRow);
            }
            return (true);
        }

        /// <summary>Set value to row data </summary>
        /// <returns>Return false if method fault, otherwice returns true.</returns>
        private bool SetCreditquantity(string NewValue, DataRow CurrentRow)
        {
            double XNewValue;

            SecondSetValue = true;
            // Unlike the debit side, clearing a credit quantity that was nonzero also calls
            // ClearIsRateFixed, which resets the row's exchange rate from its currency before the
            // credit stock is zeroed.
            if (NewValue == "0" || NewValue == "")
            {
                if (MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit quantity"].ToString(), 8) != 0)
                    ClearIsRateFixed(CurrentRow);
                CurrentRow["Credit stock"] = 0;
                CurrentRow["Credit stock available"] = 0;
                CalculateAmountByStockValues(CurrentRow);
                return (true);
            }
            if (CheckStockAccont(NewValue, CurrentRow, "Credit quantity") == false)
                return (false);
            if (CheckCostCentre(NewValue, CurrentRow, "SetCreditquantity") == false)
                return (false);
            else
            {
                XNewValue = MyDORVOTRO_Tools.GetDoubleValue(NewValue, 8);
                if (CheckMinusValue(XNewValue, "SetCreditquantity", CurrentRow) == false)
                    return (false);
                if (XNewValue == 0)
                {
                    if (MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit quantity"].ToString(), 8) != 0)
                    {
                        CurrentRow["Credit stock"] = 0;
                        CurrentRow["Credit stock available"] = 0;
                    }
                    return (true);
                }
                // Besides the debit quantity and stock, a credit quantity also zeroes Debit amount
                // and both debit equivalents. The debit setter does not touch the credit amount in
                // the same way.
                CurrentRow["Debit amount"] = 0;
                CurrentRow["Debit equivalent"] = 0;
                CurrentRow["Debit equivalent2"] = 0;
                CurrentRow["Debit quantity"] = 0;
                CurrentRow["Debit stock"] = 0;
                CurrentRow["Debit stock available"] = 0;
                // The quantity-times-rate product is written first. CalculateCreditStock may then
                // overwrite it for items with a double registration unit.
                CurrentRow["Credit stock"] = System.Math.Round(XNewValue * MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Stock register rate"].ToString(), 8), 8);
                CalculateCreditStock(NewValue, CurrentRow);
                // Availability is copied only after CalculateCreditStock, so it matches the final
                // credit stock whichever path produced it.
                CurrentRow["Credit stock available"] = CurrentRow["Credit stock"];
                CalculateAmountByStockValues(CurrentRow);
            }
            return (true);
        }

        /// <summary>
        /// For rows flagged as having a double registration unit, this replaces Credit stock with
        /// the value CalculateAvarageStockByQuantity returns. That call gets the row's account,
        /// cost centre and cost centre group plus the new quantity. Other rows return at once and
        /// keep the caller's quantity-times-rate value.
        /// </summary>
        private void CalculateCreditStock(string NewValue, DataRow CurrentRow)
        {
            // Starts at 0 and is passed by ref, so if the callee leaves it unchanged, Credit stock
            // ends up 0.
            double XCerditStock = 0;
            int Index;

            if (MyDORVOTRO_Tools.GetBooleanValue(CurrentRow["Has a double registration unit"].ToString()) == false)
                return;
            // The row's position in its table is passed to the callee along with the IDs.
            Index = CurrentRow.Table.Rows.IndexOf(CurrentRow);
            CalculateAvarageStockByQuantity(MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_AccountsID"].ToString()), MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_CostCentreID"].ToString()), MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_CostCentreGroupID"].ToString()), MyDORVOTRO_Tools.GetDoubleValue(NewValue, 8), ref XCerditStock, Index);
            CurrentRow["Credit stock"] = XCerditStock;
        }

        /// <summary>Set value to row data </summary>
        /// <returns>Return false if method fault, otherwice returns true.</returns>
        private bool SetRegisterRate(string NewValue, DataRow CurrentRow)
        {
            double XNewValue = 0;

            SecondSetValue = true;
            XNewValue = MyDORVOTRO_Tools.GetDoubleValue(NewValue, 8);
            // The raw string is stored as the rate. Then whichever side has a nonzero quantity
            // gets its stock recomputed. For example, a rate of 4 with Credit quantity 3 gives
            // Credit stock 12, and the debit stock is zeroed.
            CurrentRow["Stock register rate"] = NewValue;
            if (MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit quantity"].ToString(), 8) != 0)
            {
                CurrentRow["Credit stock"] = 0;
                CurrentRow["Credit stock available"] = 0;
                CurrentRow["Debit stock"] = System.Math.Round(XNewValue * MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit quantity"].ToString(), 8), 8);
                CurrentRow["Debit stock available"] = CurrentRow["Debit stock"];
            }
            // If both quantities are nonzero, this block runs second and wins, leaving only credit
            // stock set.
            if (MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit quantity"].ToString(), 8) != 0)
            {
                CurrentRow["Debit stock"] = 0;
                CurrentRow["Debit stock available"] = 0;

                CurrentRow["Credit stock"] = System.Math.Round(XNewValue * MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit quantity"].ToString(), 8), 8);
                CurrentRow["Credit stock available"] = CurrentRow["Credit stock"];
            }
            // Amounts are recomputed even when both quantities are zero and no stock column
            // changed.
            CalculateAmountByStockValues(CurrentRow);
            return (true);
        }

        /// <summary>Set value to row data </summary>
        /// <returns>Return false if method fault, otherwice returns true.</returns>
        private bool SetStockUnit(int OA_StockUnitsID, DataRow CurrentRow)
        {
            int i;

            // Item data comes from MyItemProperties. The first table's first row holds the item's
            // own unit columns; the second table lists related units with their StockRegisterRate.
            // For double-registration items, the requested unit is ignored: the sale unit is
            // forced and the rate set to 0.
            if (MyDORVOTRO_Tools.GetBooleanValue(MyItemProperties[0].Rows[0]["HasDoubleRegisterUnit"].ToString()) == true)
            {
                CurrentRow["Unit"] = MyItemProperties[0].Rows[0]["Sale unit"];
                CurrentRow["OA_StockUnitsID"] = MyItemProperties[0].Rows[0]["OA_StockUnitsID_SaleUnit"];
                CurrentRow["Stock register rate"] = 0;
            }
            else
            {
                // Choosing the item's base unit means a rate of exactly 1, so stock equals
                // quantity.
                if (OA_StockUnitsID == MyDORVOTRO_Tools.GetIntValue(MyItemProperties[0].Rows[0]["OA_StockUnitsID"].ToString()))
                {
                    CurrentRow["Unit"] = MyItemProperties[0].Rows[0]["Unit"];
                    CurrentRow["Stock register rate"] = 1;
                }
                else
                {
                    bool FindLine = false;
                    // Linear search; the first related unit whose RelatedOA_StockUnitsID matches
                    // supplies both the rate and the unit text.
                    for (i = 0; i < MyItemProperties[1].Rows.Count; i++)
                    {
                        if (OA_StockUnitsID == MyDORVOTRO_Tools.GetIntValue(MyItemProperties[1].Rows[i]["RelatedOA_StockUnitsID"].ToString()))
                        {
                            CurrentRow["Stock register rate"] = MyItemProperties[1].Rows[i]["StockRegisterRate"];
                            CurrentRow["Unit"] = MyItemProperties[1].Rows[i]["Unit"];
                            FindLine = true;
                            break;
                        }
                    }
                    // When no related unit matches, the error names the item by code and name and
                    // the unit by its OA_StockUnits name. Nothing in the row has been changed on
                    // this path.
                    if (FindLine == false)
                    {
                        ActiveDatabase.ErrorAdd(51060, "", "<T>Item</T> [" + MyItemProperties[0].Rows[0]["Code"] + " - " + MyItemProperties[0].Rows[0]["Name"] + "] <T>Unit</T> [" + MyDORVOTRO_Tools.GetValue("[Unit]", "[OA_StockUnits]", "OA_StockUnitsID = " + OA_StockUnitsID.ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans) + "]" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetStockUnit", "DORVOTRO_Accounting");
                        return false;
                    }
                }
            }
            return (true);
        }

        /// <summary>Set value to row data </summary>
        private void SetStockValues(DataRow CurrentRow)
        {
            // Rows with a double registration unit are left as they are, in line with
            // CalculateCreditStock computing their credit stock differently.
            if (MyDORVOTRO_Tools.GetBooleanValue(CurrentRow["Has a double registration unit"].ToString()) == true)
                return;
            // Both sides are recomputed from their quantities. For example, Debit quantity 2 and
            // Credit quantity 0 at rate 1.5 give Debit stock 3 and Credit stock 0. Amounts are not
            // recalculated here.
            CurrentRow["Debit stock"] = System.Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit quantity"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Stock register rate"].ToString(), 8), 8);
            CurrentRow["Credit stock"] = System.Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit quantity"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Stock register rate"].ToString(), 8), 8);
            CurrentRow["Debit stock available"] = CurrentRow["Debit stock"];
            CurrentRow["Credit stock available"] = CurrentRow["Credit stock"];
        }

        /// <summary>Clear row stock fields. </summary>
        private void ClearStockFields(DataRow CurrentRow)
        {
            // Text columns become empty, the flag, unit ID and calculation-type columns become
            // DBNull, and every numeric stock column becomes 0. No amount recalculation follows.
            CurrentRow["Unit"] = "";
            CurrentRow["Has a double registration unit"] = DBNull.Value;
            CurrentRow["Register unit"] = "";
            CurrentRow["OA_StockUnitsID"] = DBNull.Value;
            CurrentRow["Debit quantity"] = 0;
            CurrentRow["Credit quantity"] = 0;
            CurrentRow["Debit stock"] = 0;
            CurrentRow["Credit stock"] = 0;
            CurrentRow["Stock register rate"] = 0;
            CurrentRow["Debit stock available"] = 0;
            CurrentRow["Credit stock available"] = 0;
            CurrentRow["Amount calculation type"] = DBNull.Value;
        }

        /// <summary>Clear "Is rate fixed" row flag and update exchange rate by currency. </summary>
        private void ClearIsRateFixed(DataRow CurrentRow)
        {
            // The flag is cleared first, then the row's own currency ID is passed back through
            // SetOA_CurrenciesID, which the summary says updates the exchange rate.
            CurrentRow["Is rate fixed"] = 0;
            SetOA_CurrenciesID(CurrentRow["OA_CurrenciesID"].ToString(), CurrentRow);
        }

        /// <summary>Set value to row data </summary>
        /// <returns>Return false if method fault, otherwice returns true.</returns>
        private bool SetDebitstock(string NewValue, DataRow CurrentRow)
        {
            double XNewValue;
            SecondSetValue = true;


            // A nonzero typed stock is refused while the row holds a credit quantity, and the
            // message reports that quantity.
            XNewValue = MyDORVOTRO_Tools.GetDoubleValue(NewValue, 8);
            if (XNewValue != 0)
            {
                if (MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit quantity"].ToString(), 8) != 0)
                {
                    ActiveDatabase.ErrorAdd(51118, "", "<T>Credit quantity</T> = " + MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit quantity"].ToString(), 8) + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetDebitstock", "DORVOTRO_Accounting");
                    return false;
                }
                if (CheckStockAccont(NewValue, CurrentRow, "Debit stock") == false)
                    return false;
                if (CheckCostCentre(NewValue, CurrentRow, "SetDebitstock") == false)
                    return (false);
                else
                {
                    if (CheckMinusValue(XNewValue, "SetDebitstock", CurrentRow) == false)
                        return (false);
                    CurrentRow["Credit stock"] = 0;
                    CurrentRow["Credit stock available"] = 0;
                    // The rate is back-computed without rounding. For example, Debit stock 12 with
                    // Debit quantity 4 gives rate 3; with no debit quantity the rate stays 0.
                    CurrentRow["Stock register rate"] = 0;
                    {
                        if (MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit quantity"].ToString(), 8) != 0)
                            CurrentRow["Stock register rate"] = XNewValue / MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit quantity"].ToString(), 8);
                    }
                }
            }
            // A zero value skips every check and just clears debit stock and availability; the
            // credit columns are left untouched.
            CurrentRow["Debit stock"] = XNewValue;
            CurrentRow["Debit stock available"] = XNewValue;
            CalculateAmountByStockValues(CurrentRow);
            return (true);
        }

        /// <summary>Set value to row data </summary>
        /// <returns>Return false if method fault, otherwice returns true.</returns>
        private bool SetCreditstock(string NewValue, DataRow CurrentRow)
        {
            double XNewValue;

            SecondSetValue = true;
            XNewValue = MyDORVOTRO_Tools.GetDoubleValue(NewValue, 8);
            
            // Mirrors SetDebitstock: a nonzero credit stock is refused while a debit quantity
            // exists, then validated.
            if (XNewValue != 0)
            {
                if (MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit quantity"].ToString(), 8) != 0)
                {

                    ActiveDatabase.ErrorAdd(51119, "", "<T>Debit quantity</T> = " + MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit quantity"].ToString(), 8) + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetCreditstock", "DORVOTRO_Accounting");
                    return false;
                }
                if (CheckStockAccont(NewValue, CurrentRow, "Credit stock") == false)
                    return false;
                if (CheckCostCentre(NewValue, CurrentRow, "SetCreditstock") == false)
                    return (false);
                else
                {
                    if (CheckMinusValue(XNewValue, "SetCreditstock", CurrentRow) == false)
                        return (false);
                    CurrentRow["Debit stock"] = 0;
                    CurrentRow["Debit stock available"] = 0;
                    // Example: Credit stock 10 with Credit quantity 4 gives rate 2.5. Without a
                    // credit quantity the rate is left at 0.
                    CurrentRow["Stock register rate"] = 0;
                    if (MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit quantity"].ToString(), 8) != 0)
                        CurrentRow["Stock register rate"] = XNewValue / MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Credit quantity"].ToString(), 8);
                }
            }
            // Written on every successful path, including zero, so a zero value only clears credit
            // stock and availability.
            CurrentRow["Credit stock"] = XNewValue;
            CurrentRow["Credit stock available"] = XNewValue;
            CalculateAmountByStockValues(CurrentRow);
            return (true);
        }

        /// <summary>Set value to row data </summary>
        /// <returns>Return false if method fault, otherwice returns true.</returns>
        private bool SetDebitStockAvailable(string NewValue, DataRow CurrentRow)
        {
            double XNewValue;

            // The value is validated with the same three checks as the quantity setters.
            SecondSetValue = true;
            if (CheckStockAccont(NewValue, CurrentRow, "Debit stock available") == false)
                return (false);
            if (CheckCostCentre(NewValue, CurrentRow, "SetDebitStockAvailable") == false)
                return (false);
            XNewValue = MyDORVOTRO_Tools.GetDoubleValue(NewValue, 8);
            if (CheckMinusValue(XNewValue, "SetDebitStockAvailable", CurrentRow) == false)
                return (false);
            // The new value is not written to the row by this method. On success, only the
            // opposite Credit stock available column is zeroed.
            CurrentRow["Credit stock available"] = 0;
            return (true);
        }

        /// <summary>Set value to row data </summary>
        /// <returns>Return false if method fault, otherwice returns true.</returns>
        private bool SetCreditStockAvailable(string NewValue, DataRow CurrentRow)
        {
            double XNewValue;

            SecondSetValue = true;
            if (CheckStockAccont(NewValue, CurrentRow, "Credit stock available") == false)
                return (false);
            if (CheckCostCentre(NewValue, CurrentRow, "SetCreditStockAvailable") == false)
                return (false);
            XNewValue = MyDORVOTRO_Tools.GetDoubleValue(NewValue, 8);
            if (CheckMinusValue(XNewValue, "SetCreditStockAvailable", CurrentRow) == false)
                return (false);
            // Mirrors the debit version: after validation, only Debit stock available is zeroed
            // here.
            CurrentRow["Debit stock available"] = 0;
            return (true);
        }

        /// <summary>
        /// Logs error 51056 under the source name the caller supplies. It returns nothing, so any
        /// rejection of the edit is up to the caller.
        /// </summary>
        private void DisabletockFildUpdate(string ErroSource, DataRow CurrentRow)
        {
            ActiveDatabase.ErrorAdd(51056, "", "<T>You can not set stock value. Use debit or credit quantity fields.</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, ErroSource, "DORVOTRO_Accounting");
        }

        /// <summary>
        /// Builds the location suffix appended to every error message in this file.
        /// </summary>
        private string TransactionsID_AndEntryIndexMessage(DataRow CurrentRow)
        {
            int i;

            // Entry numbers are 1-based: the row at table index 0 is reported as Entry number [1].
            // A row not in its table gets index -1, so it reports [0].
            i = CurrentRow.Table.Rows.IndexOf(CurrentRow) + 1;
            // The account, OA_TransactionsID and OA_EntriesID parts are left out when the account
            // is empty or the IDs are zero, so an unsaved new entry shows only the date and entry
            // number.
            return " <T>Transaction date</T> [<D>" + TransactionDate.ToString() + "</D>] \n" + (MyDORVOTRO_Tools.GetStringValue(CurrentRow["Account"].ToString()) == "" ? "" : "<T>Account</T> [" + CurrentRow["Account"].ToString() + "] ") + (_ID == 0 ? "" : ("OA_TransactionsID [" + _ID.ToString() + "] ")) + " " + (MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_EntriesID"].ToString()) == 0 ? "" : ("OA_EntriesID [" + CurrentRow["OA_EntriesID"].ToString() + "]")) + " <T>Entry number</T> [" + i.ToString() + "]";
        }

        private string TransactionMessage()
        {
            DataTable amTable;

            // An unsaved transaction (_ID 0) yields an empty string with no database read.
            if (_ID == 0)
                return ("");
            amTable = new DataTable();
            MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [TransactionDate],[DocumentNumber] FROM [OA_Transactions] WHERE [OA_TransactionsID]=" + _ID.ToString(), amTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            // If the stored transaction is not found, only its ID is reported. Otherwise the ID,
            // document number and date are reported on separate lines.
            if (amTable.Rows.Count == 0)
                return ("\nOA_TransactionsID [" + _ID.ToString() + "]\n");
            return ("\nOA_TransactionsID [" + _ID.ToString() + "]\n<T>Document number</T> [" + MyDORVOTRO_Tools.GetStringValue(amTable.Rows[0]["DocumentNumber"].ToString()) + "]\n<T>Date</T>[<D>" + MyDORVOTRO_Tools.GetDateTimeValue((DateTime)amTable.Rows[0]["TransactionDate"], true) + "</D>]");
        }

        /// <summary>Set value to row data </summary>
        /// <returns>Return false if method fault, otherwice returns true.</returns>
        private bool SetCashFlowAbridgment(string NewValue, DataRow CurrentRow)
        {
            string newValue;
            SecondSetValue = true;
            // An empty abbreviation clears the category link and succeeds.
            if (NewValue == "")
            {
                CurrentRow["OA_CashflowCategoriesID"] = DBNull.Value;
                return (true);
            }
            // Looks up the category ID by abbreviation. Single quotes are doubled so that a name
            // containing an apostrophe stays one SQL string literal.
            newValue = MyDORVOTRO_Tools.GetValue("OA_CashflowCategoriesID", "OA_CashflowCategories", "Abridgment =N'" + NewValue.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            // An empty lookup result covers both a missing row and a row the user cannot read, so
            // a single message describes both.
            if (newValue == "")
            {
                ActiveDatabase.ErrorAdd(51061, "", "[" + NewValue + "] <T>Record is not in table or user have no permissions to read this record.</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetCashFlowAbridgment", "DORVOTRO_Accounting");
                return (false);
            }
            // Only the ID column is written; the Cash flow text column is not updated by this
            // method.
            CurrentRow["OA_CashflowCategoriesID"] = Int32.Parse(newValue);
            return (true);
        }

        /// <summary>Set value to row data </summary>
        /// <returns>Return false if method fault, otherwice returns true.</returns>
        private bool SetOA_CashflowCategoriesID(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;
            // Both "" and "0" clear the ID and the Cash flow text together.
            if (NewValue == "" || NewValue == "0")
            {
                CurrentRow["OA_CashflowCategoriesID"] = DBNull.Value;
                CurrentRow["Cash flow"] = "";
                return (true);
            }
            // NewValue goes through GetIntValue before it is placed in the SQL condition.
            var value = MyDORVOTRO_Tools.GetValue("Abridgment", "OA_CashflowCategories", "OA_CashflowCategoriesID = " + MyDORVOTRO_Tools.GetIntValue(NewValue).ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            if (value == "")
            {
                ActiveDatabase.ErrorAdd(51062, "", "[" + NewValue + "] <T>Record is not in table or user have no permissions to read this record.</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetOA_CashflowCategoriesID", "DORVOTRO_Accounting");
                return (false);
            }
            // Only the Cash flow text is written on success; the ID column is not set in this
            // method.
            CurrentRow["Cash flow"] = value;
            return (true);
        }

        /// <summary>Set value to row data </summary>
        /// <returns>Return false if method fault, otherwice returns true.</returns>
        private bool SetRelatedOA_EntriesID(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;

            // Existing links are cleared first, so any failure below leaves the row with no
            // related entry.
            CurrentRow["Related OA_EntriesID"] = DBNull.Value;
            CurrentRow["Related OA_TransactionsID"] = DBNull.Value;
            CurrentRow["Related document number"] = DBNull.Value;
            SecondSetValue = true;
            // Empty or "0" returns false without logging an error, after the links above have
            // already been cleared.
            if (NewValue == "" || NewValue == "0")
                return (false);
            var amTable = new DataTable();
            // The right joins keep the entry even when it has no transaction or cost centre, so
            // those columns can come back as DBNull and be copied as such.
            MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [OA_CostCentre].[OA_CostCentreID],[OA_CostCentre].[OA_CostCentreGroupID],[OA_CostCentre].[Name] AS [Cost centre],[OA_Transactions].[DocumentNumber],[OA_Entries].[OA_TransactionsID] FROM [OA_CostCentre] RIGHT JOIN ([OA_Transactions] RIGHT JOIN [OA_Entries] ON [OA_Transactions].[OA_TransactionsID]=[OA_Entries].[OA_TransactionsID]) ON [OA_CostCentre].[OA_CostCentreID]=[OA_Entries].[OA_CostCentreID] WHERE [OA_Entries].[OA_EntriesID]= " + MyDORVOTRO_Tools.GetIntValue(NewValue).ToString(), amTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            if (amTable.Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd(51063, "", "OA_EntriesID = [" + NewValue + "]\n<T>Record is not in table or user have no permissions to read this record.</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetRelatedOA_EntriesID", "DORVOTRO_Accounting");
                return (false);
            }
            CurrentRow["Related OA_EntriesID"] = MyDORVOTRO_Tools.GetIntValue(NewValue);
            CurrentRow["Related OA_TransactionsID"] = amTable.Rows[0]["OA_TransactionsID"];
            CurrentRow["Related document number"] = amTable.Rows[0]["DocumentNumber"];
            // The related entry's cost centre and group overwrite the row's own cost centre
            // values.
            CurrentRow["OA_CostCentreID"] = amTable.Rows[0]["OA_CostCentreID"];
            CurrentRow["Cost centre"] = amTable.Rows[0]["Cost centre"];
            CurrentRow["OA_CostCentreGroupID"] = amTable.Rows[0]["OA_CostCentreGroupID"];
            return (true);
        }

        /// <summary>Set value to row data </summary>
        /// <returns>Return false if method fault, otherwice returns true.</returns>
        private bool SetRelatedocumentNumber(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;
            // Blank or "0" clears both related IDs and succeeds. The Related document number
            // column is not written here.
            if (MyDORVOTRO_Tools.GetStringValue(NewValue.Trim()) == "" || MyDORVOTRO_Tools.GetStringValue(NewValue.Trim()) == "0")
            {
                CurrentRow["Related OA_EntriesID"] = DBNull.Value;
                CurrentRow["Related OA_TransactionsID"] = DBNull.Value;
                return (true);
            }
            var amTable = new DataTable();
            // Matches entries on the row's account and the given document number. Quotes are
            // doubled as in the other lookups.
            MyDORVOTRO_Tools.FillDataTableFromDatabase("SELECT [T].[OA_TransactionsID],[E].[OA_EntriesID],[E].[OA_CostCentreID],[C].[OA_CostCentreGroupID],[C].[Name] AS [Cost centre]FROM [OA_CostCentre] AS [C] RIGHT JOIN  ([OA_Transactions] AS [T] RIGHT JOIN [OA_Entries] AS [E]  ON [T].[OA_TransactionsID]=[E].[OA_TransactionsID])  ON [C].[OA_CostCentreID]=[E].[OA_CostCentreID]  WHERE [E].[OA_AccountsID]=" + CurrentRow["OA_AccountsID"].ToString() + " AND [T].[DocumentNumber]=N'" + NewValue.Replace("'", "''") + "'", amTable, ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            if (amTable.Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd(51056, "", "<T>Transaction with specified document number and account not found!</T>\n<T>Document number</T> [" + NewValue + "]" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetRelatedocumentNumber", "DORVOTRO_Accounting");
                return (false);
            }
            // Only a single match is applied. Its cost centre replaces the row's, and a null group
            // stays DBNull instead of being converted.
            if (amTable.Rows.Count == 1)
            {
                CurrentRow["Related OA_EntriesID"] = MyDORVOTRO_Tools.GetIntValue(amTable.Rows[0]["OA_EntriesID"].ToString());
                CurrentRow["Related OA_TransactionsID"] = MyDORVOTRO_Tools.GetIntValue(amTable.Rows[0]["OA_TransactionsID"].ToString());
                CurrentRow["OA_CostCentreID"] = MyDORVOTRO_Tools.GetIntValue(amTable.Rows[0]["OA_CostCentreID"].ToString());
                CurrentRow["Cost centre"] = MyDORVOTRO_Tools.GetStringValue(amTable.Rows[0]["Cost centre"].ToString());
                if (DBNull.Value.Equals(amTable.Rows[0]["OA_CostCentreGroupID"]))
                    CurrentRow["OA_CostCentreGroupID"] = DBNull.Value;
                else
                    CurrentRow["OA_CostCentreGroupID"] = MyDORVOTRO_Tools.GetIntValue(amTable.Rows[0]["OA_CostCentreGroupID"].ToString());
            }
            else if (amTable.Rows.Count > 1)
            {
                // Several matches are logged as a warning rather than an error, return false, and
                // leave the row unchanged.
                ActiveDatabase.ErrorAdd(51145, "", "<T>More than one transaction with specified document number and account is detected!</T>\n<T>Choose related document from list (use button with thee point).</T>\n<T>Document number</T> [" + NewValue + "]" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Warning, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetRelatedocumentNumber", "DORVOTRO_Accounting");
                return (false);
            }

            return (true);
        }

        /// <summary>
        /// Accepts a 1-based sequence number that points at another entry of this transaction with
        /// the same account.
        /// </summary>
        private void SetRelateSequenceNumber(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;
            int i = 0;

            // Blank or "0" clears the stored sequence number and returns.
            if (MyDORVOTRO_Tools.GetStringValue(NewValue.Trim()) == "" || MyDORVOTRO_Tools.GetStringValue(NewValue.Trim()) == "0")
            {
                CurrentRow["Related sequence number"] = DBNull.Value;
                return;
            }
            if (MyDORVOTRO_Tools.IsStringAnInteger(NewValue.Trim()))
            {
                // The number is converted to an index. For example, "3" gives index 2, which is
                // accepted only if it lies inside the table, is not this row's own index, and that
                // entry has the same account.
                i = MyDORVOTRO_Tools.GetIntValue(NewValue.Trim()) - 1;
                if (i >= 0 && i != CurrentRow.Table.Rows.IndexOf(CurrentRow) && i < CurrentRow.Table.Rows.Count)
                {
                    // The candidate entry is read from EntriesListView at the same index used for
                    // the bounds check.
                    if (MyDORVOTRO_Tools.GetIntValue(EntriesListView.Rows[i]["OA_AccountsID"].ToString()) == MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_AccountsID"].ToString()))
                    {
                        // On success, the related entry and transaction IDs are cleared. The
                        // Related sequence number column itself is not written here.
                        CurrentRow["Related OA_EntriesID"] = DBNull.Value;
                        CurrentRow["Related OA_TransactionsID"] = DBNull.Value;
                        return;
                    }
                }
            }

            // Every other case lands here: a non-integer, an out-of-range number, the row itself
            // or a different account. The method returns nothing, so failure shows only as this
            // logged error.
            ActiveDatabase.ErrorAdd(51056, "", "<T>Field</T>[<T>Related sequence number</T>].\n<T>Set entry sequence number with same account from this transaction or set empty value.</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetRelateSequenceNumber", "DORVOTRO_Accounting");
        }
    }
}

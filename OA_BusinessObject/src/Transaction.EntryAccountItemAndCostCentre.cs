/*
 * Validates edits to the cells of an accounting entry row in a DataTable and fills the cells that
 * depend on them. OnColumnChanging has the signature of a DataTable ColumnChanging handler: it
 * sends each edited column to a setter, and when that setter returns false or throws, it puts the
 * stored value back as the proposed value so the edit does not take effect. The setters look up
 * accounts, items, stock units and cost centres through MyDORVOTRO_Tools, log failures through
 * ActiveDatabase.ErrorAdd, and write other cells of the same row. They set the shared
 * SecondSetValue flag first, so the handler runs again for those writes but returns at once, and
 * it clears the flag when it finishes. Account lookups leave their result in MyAccountProperties
 * and item lookups leave theirs in MyItemProperties. Later steps read Rows[0] of these, so the
 * lookup must succeed before those steps run.
 */
using System;
using System.ComponentModel;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
using System.Data;
using GalmeBex;
using System.IO;

namespace OA_BusinessObject
{
    public partial class Transaction
    {
        /// <summary>
        /// Runs before a cell value is stored, while args.Row still holds the old value. This is
        /// why every revert copies args.Row[column] back into args.ProposedValue. Each case passes
        /// the proposed value to its setter as text. A false result from the setter cancels the
        /// edit, but any cells the setter had already written stay written.
        /// </summary>
        private void OnColumnChanging(object sender, DataColumnChangeEventArgs args)
        {
            // A setter that writes another cell of the same row raises this event again for that
            // cell. While the flag is true, that nested call does nothing, so the dependent write
            // is stored as it is, without being validated again.
            if (SecondSetValue == true)
            {
                //using in recursive call of setters to prevent parallel calls.
                return;
            }

            // When CheckDocumentalConfirm returns false, every edit to a named column is cancelled
            // before any setter runs. SecondSetValue is already false here, so it needs no reset.
            if (args.Column.ColumnName != "" && CheckDocumentalConfirm() == false)
            {
                // Restoring the stored value as the proposed value is how an edit is cancelled
                // without throwing back to the caller that made the edit.
                args.ProposedValue = args.Row[args.Column.ColumnName];
                return;
            }

            // Any exception thrown by a setter is swallowed. The catch then resets the proposed
            // value to the stored one, because the revert inside the case is skipped.
            try
            {
                switch (args.Column.ColumnName)
                {
                    case "Account":
                        // The account code is validated and its dependent cells are derived. The
                        // Account cell itself receives the proposed value when the event
                        // completes.
                        if (SetEntryAccount(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "OA_AccountsID":
                        if (SetEntryOA_AccountsID(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "Debit amount":
                        // The proposed text is normalised to a number with the argument 8 before
                        // the setter sees it. The normalised value also replaces the proposed
                        // value, so it is what gets stored when the setter accepts it.
                        args.ProposedValue = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8);
                        if (SetDebitAmount(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "Credit amount":
                        // Same normalisation as the debit amount. For example, the proposed text
                        // is converted once here, and the setter then receives that converted
                        // value's ToString().
                        args.ProposedValue = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8);
                        if (SetCreditAmount(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "Currency":
                        if (SetCurrency(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "OA_CurrenciesID":
                        if (SetOA_CurrenciesID(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "Is rate fixed":
                        // The setter's result decides whether the edit to the fixed-rate flag is
                        // kept.
                        if (SetIsRateFixed(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "Rate":
                        if (SetRate(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "Rate2":
                        if (SetRate2(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "Debit equivalent":
                        // The equivalent, quantity, stock and available-stock columns below all
                        // follow the same pattern: normalise to a number with 8, then validate.
                        args.ProposedValue = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8);
                        if (SetDebitequivalent(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "Credit equivalent":
                        args.ProposedValue = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8);
                        if (SetCreditEquivalent(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "Debit equivalent2":
                        args.ProposedValue = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8);
                        if (SetDebitequivalent2(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "Credit equivalent2":
                        args.ProposedValue = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8);
                        if (SetCreditEquivalent2(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "Debit quantity":
                        args.ProposedValue = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8);
                        if (SetDebitquantity(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "Credit quantity":
                        args.ProposedValue = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8);
                        if (SetCreditquantity(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "Debit stock":
                        args.ProposedValue = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8);
                        if (SetDebitstock(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "Credit stock":
                        args.ProposedValue = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8);
                        if (SetCreditstock(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "Stock register rate":
                        // The register rate is passed through as text, without numeric
                        // normalisation first.
                        if (SetRegisterRate(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "Debit stock available":
                        args.ProposedValue = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8);
                        if (SetDebitStockAvailable(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "Credit stock available":
                        args.ProposedValue = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8);
                        if (SetCreditStockAvailable(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "Unit":
                        // A false result means the unit name was rejected by the account, cost
                        // centre, lookup or stock unit checks.
                        if (SetEntryUnit(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            //revert last inputed value
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "OA_StockUnitsID":
                        if (SetEntryOA_StockUnitsID(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            //revert last inputed value
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "Cost centre":
                        // A blank cost centre name is replaced by a default inside SetCostCentre,
                        // but the proposed value itself is left as typed.
                        if (SetCostCentre(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            //revert last inputed value
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "OA_CostCentreID":
                        if (SetOA_CostCentreID(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            //revert last inputed value
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "Cost unit":
                        if (SetCostUnit(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            //revert last inputed value
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "OA_CostUnitID":
                        if (SetOA_CostUnitID(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            //revert last inputed value
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "Cash flow":
                        if (SetCashFlowAbridgment(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            //revert last inputed value
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "OA_CashflowCategoriesID":
                        if (SetOA_CashflowCategoriesID(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            //revert last inputed value
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "Amount calculation type":
                        // Only the first character of the proposed value is passed on. An empty
                        // proposed value makes Substring throw; the catch below swallows it and
                        // the edit is reverted.
                        SetAmountCalculationType(args.ProposedValue.ToString().Substring(0, 1), args.Row);
                        break;
                    case "Action in case disbalance":
                        if (SetActionInCaseDisbalance(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            //revert last inputed value
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "OA_ItemsID":
                        // OA_ItemsID cannot be edited directly. An error is logged and the
                        // proposed value is reverted, so the edit does not go through. The
                        // intended route is through Account or OA_AccountsID, whose setters derive
                        // the item.
                        ActiveDatabase.ErrorAdd(51048, "", "Use [OA_Accounts] or [Account] fields for update [OA_ItemsID]", "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "OnColumnChanging", "DORVOTRO_Accounting", 0);
                        // Setting the flag here has no effect on a nested call, because no cell is
                        // written in this case. The flag is cleared again after the try block.
                        args.ProposedValue = args.Row[args.Column.ColumnName];
                        SecondSetValue = true;
                        break;
                    case "Related OA_EntriesID":
                        if (SetRelatedOA_EntriesID(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            //revert last inputed value
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "Related document number":
                        if (SetRelatedocumentNumber(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            //revert last inputed value
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "Related sequence number":
                        // The setter's result is not checked, so this edit is kept unless the
                        // setter throws.
                        SetRelateSequenceNumber(args.ProposedValue.ToString(), args.Row);
                        break;
                    case "Memorial":
                        if (SetMemorial(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                    case "Main entry":
                        // SetMainEntry may also write the Action in case disbalance cell. That
                        // write is not checked by SetActionInCaseDisbalance, because the flag is
                        // set.
                        if (SetMainEntry(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            SecondSetValue = true;
                        }
                        break;
                }
            }
            catch
            {
                // SecondSetValue may have been left true by the setter that threw. The reset below
                // runs after this block, so the next edit is handled normally.
                args.ProposedValue = args.Row[args.Column.ColumnName];
            }

            // Runs on every path that reaches the switch, whether the edit succeeded, failed or
            // threw. Without it, every later edit would return early at the top of the handler.
            SecondSetValue = false;
        }

        /// <summary>
        /// "0" or empty means the main-entry flag is being cleared, and that is always accepted.
        /// Setting it is refused while Memorial holds a nonzero value. For example, Memorial 3 with
        /// a new value of "True" logs error 51116 and the edit is reverted.
        /// </summary>
        private bool SetMainEntry(string NewValue, DataRow CurrentRow)
        {
            //This functions used for main entry and set of actions in case disbalance.

            SecondSetValue = true;

            if (NewValue == "0" || NewValue == "")
            {
                return true;
            }

            // Memorial and main entry exclude each other. SetMemorial enforces the same rule from
            // the other side.
            if (MyDORVOTRO_Tools.GetIntValue(CurrentRow["Memorial"].ToString()) != 0)
            {
                ActiveDatabase.ErrorAdd(51116, "", "<T>First clear memorial field.</T><T>Set memorial in non main entry, because it contains relationship between account and corespondent account.</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetMainEntry", "DORVOTRO_Accounting", 0);
                return false;
            }

            // Gives a new main entry a default disbalance action of 0 when none is set. The write
            // bypasses SetActionInCaseDisbalance, which would reject it because the stored Main
            // entry is not yet true.
            if (CurrentRow["Action in case disbalance"].Equals(System.DBNull.Value))
            {
                CurrentRow["Action in case disbalance"] = 0;
            }

            return true;
        }

        /// <summary>
        /// Clearing the memorial ("0" or empty) is always accepted. A real value is refused when
        /// the row's stored Main entry reads as true.
        /// </summary>
        private bool SetMemorial(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;

            if (NewValue == "0" || NewValue == "")
            {
                return true;
            }

            // A boolean cell gives "True" from ToString(), and DBNull gives an empty string, so a
            // row with no main-entry value counts as a non-main entry.
            if (CurrentRow["Main entry"].ToString()=="True")
            {
                ActiveDatabase.ErrorAdd(51116, "", "<T>Set memorial in non main entry, because it contains relationship between account and corespondent account.</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetMemorial", "DORVOTRO_Accounting", 0);
                return false;
            }

            return true;
        }

        private void SetAmountCalculationType(string NewValue, DataRow CurrentRow)
        {
            return;
        }

        /// <summary>
        /// Accepts any new value, but only on a row whose stored Main entry is true. On any other
        /// row the edit is reverted, whatever the value is.
        /// </summary>
        private bool SetActionInCaseDisbalance(string NewValue, DataRow CurrentRow)
        {
            //This functions used for main entry and set of actions in case disbalance.
            SecondSetValue = true;

            if (CurrentRow["Main entry"].ToString()!="True")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks up the account by its code and validates it. It then writes OA_AccountsID and the
        /// copied account attributes, and re-derives the item, stock unit and amount. Clearing the
        /// code also clears those fields, and the method returns true so the Account cell is
        /// cleared as well.
        /// </summary>
        private bool SetEntryAccount(string NewValue, DataRow CurrentRow)
        {
            // Set before any write to OA_AccountsID or the account attribute cells, so those
            // writes do not re-enter the handler and are not validated again.
            SecondSetValue = true;

            if (NewValue != "")
            {
                // Fills MyAccountProperties, which CheckAccountProperties and the following steps
                // read at Rows[0].
                if (GetAccountInfo(NewValue, 0, CurrentRow) == false)
                {
                    return false;
                }

                if (CheckAccountProperties(CurrentRow) == false)
                {
                    return false;
                }

                // Reads OA_ItemsID before SetRestOfAccountFields overwrites it, so this is the
                // item of the previously selected account. The fixed-rate flag is cleared when
                // that old item is set and the new account's write-off method is 0.
                if (MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString()) != 0)
                {
                    if (MyDORVOTRO_Tools.GetIntValue(MyAccountProperties.Rows[0]["WriteOff Method"].ToString()) == 0)
                    {
                        ClearIsRateFixed(CurrentRow);
                    }
                }

                CurrentRow["OA_AccountsID"] = MyDORVOTRO_Tools.GetIntValue(MyAccountProperties.Rows[0]["OA_AccountsID"].ToString());

                SetRestOfAccountFields(CurrentRow);
            }
            else
            {
                // The empty-code branch returns true, so the Account cell is cleared too. It skips
                // the item and amount steps below.
                CurrentRow["OA_AccountsID"] = System.DBNull.Value;
                ClearRestOfAccountFields(CurrentRow);
                ClearIsRateFixed(CurrentRow);
                return true;
            }

            // The OA_ItemsID cell now holds the new account's item, or is null. SetOA_ItemsID then
            // loads or clears the stock unit cells to match, and the amount is recalculated last
            // because it depends on them.
            SetOA_ItemsID(CurrentRow["OA_ItemsID"].ToString(), CurrentRow);
            CalculateAmountByStockValues(CurrentRow);

            return true;
        }

        /// <summary>
        /// A nonzero AccountID takes precedence, and AccountString is then ignored. Otherwise the
        /// code is matched as a Unicode string literal, with each single quote doubled. For
        /// example, O'K becomes N'O''K'.
        /// </summary>
        private bool GetAccountInfo(string AccountString, int AccountID, DataRow CurrentRow)
        {
            if (AccountID != 0)
            {
                MyAccountPropsStruct[0].TableName = "ViewOA_Accounts";
                MyAccountPropsStruct[0].ID_FieldName = "OA_AccountsID";
                MyAccountPropsStruct[0].WHERE_String = "WHERE [ViewOA_Accounts].[OA_AccountsID] = " + AccountID;
            }
            else
            {
                MyAccountPropsStruct[0].TableName = "ViewOA_Accounts";
                MyAccountPropsStruct[0].ID_FieldName = "OA_AccountsID";
                MyAccountPropsStruct[0].WHERE_String = "WHERE [ViewOA_Accounts].[Account] =N'" + AccountString.Replace("'", "''") + "'";
            }
            

            // Reads one query into MyAccountProps. A read failure is logged with the tool's own
            // error number, description and command.
            if (MyDORVOTRO_Tools.ReadDataFromDatabase(1, MyAccountPropsStruct, MyAccountProps, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout) == false)
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetAccountInfo", "DORVOTRO_Accounting", 0);
                return false;
            }
            
            // Replaced on every successful read, so later steps always see the account of the most
            // recent lookup.
            MyAccountProperties = MyAccountProps[0];

            // An account that does not exist, or cannot be read, gives an empty table. Error 51004
            // names the code or the ID, whichever was used for the search. The true result
            // therefore guarantees that Rows[0] exists.
            if (MyAccountProperties.Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd(51004, "", (AccountID == 0 ? "<T>Account</T> [" + AccountString + "] " : "<T>OA_AccountsID</T> [" + AccountID.ToString() + "] ") + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetAccountInfo", "DORVOTRO_Accounting", 0);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Mirrors SetEntryAccount but searches by ID, and it also writes the Account code cell.
        /// Any value that GetIntValue turns into 0 clears the account cells and returns false, so
        /// the OA_AccountsID cell keeps its stored value.
        /// </summary>
        private bool SetEntryOA_AccountsID(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;

            int _NewValue = MyDORVOTRO_Tools.GetIntValue(NewValue);

            if (_NewValue != 0)
            {
                if (GetAccountInfo("", _NewValue, CurrentRow) == false)
                {
                    return false;
                }

                if (CheckAccountProperties(CurrentRow) == false)
                {
                    return false;
                }

                // As in SetEntryAccount, this is the item of the old account, read before the new
                // account's fields are copied in.
                if (MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString()) != 0)
                {
                    if (MyDORVOTRO_Tools.GetIntValue(MyAccountProperties.Rows[0]["WriteOff Method"].ToString()) == 0)
                    {
                        ClearIsRateFixed(CurrentRow);
                    }
                }

                // The proposed value is parsed to an int, so the stored ID is the parsed number
                // and not the raw text.
                CurrentRow["OA_AccountsID"] = _NewValue;
                CurrentRow["Account"] = MyAccountProperties.Rows[0]["Account"].ToString();

                SetRestOfAccountFields(CurrentRow);
            }
            else
            {
                // These cleared cells stay cleared, even though the false result below reverts the
                // OA_AccountsID edit itself.
                CurrentRow["OA_AccountsID"] = System.DBNull.Value;
                CurrentRow["Account"] = "";
                ClearRestOfAccountFields(CurrentRow);
                return false;
            }

            SetOA_ItemsID(CurrentRow["OA_ItemsID"].ToString(), CurrentRow);
            CalculateAmountByStockValues(CurrentRow);

            return true;
        }

        /// <summary>
        /// Runs two checks on MyAccountProperties, so it must follow a successful GetAccountInfo.
        /// The leaf check comes first.
        /// </summary>
        private bool CheckAccountProperties(DataRow CurrentRow)
        {
            if (IsAccountLeaf(CurrentRow) == false)
            {
                return false;
            }

            // The account is refused when its Type is 1 and the row already carries stock. For
            // example, a Type of 1 with a debit stock of 5 logs error 51049, while a Type of 1
            // with both stock values at 0 passes.
            if (MyDORVOTRO_Tools.GetIntValue(MyAccountProperties.Rows[0]["Type"].ToString()) == 1)  // Account type -1 Passive
            {
                if (MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Debit stock"].ToString(), 8) != 0 || MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["credit stock"].ToString(), 8) != 0)
                {
                    ActiveDatabase.ErrorAdd(51049, "", "<T>Stock maintenance disable for passive type accounts.</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CheckAccountProperties", "DORVOTRO_Accounting", 0);
                    return false;
                }

            }
            return true;
        }

        private bool IsAccountLeaf(DataRow CurrentRow)
        {
            // Only accounts whose Leaf value reads as true are accepted. Any other account logs
            // error 51039, quoting its code and name.
            if (MyDORVOTRO_Tools.GetBooleanValue(MyAccountProperties.Rows[0]["Leaf"].ToString()) == true)
            {
                return true;
            }
            ActiveDatabase.ErrorAdd(51039, "", "<T>Account</T> [" + MyAccountProperties.Rows[0]["Account"].ToString() + " - " + MyAccountProperties.Rows[0]["Name"].ToString() + "]. <T>Only leaf accounts enable in transaction.</T> " + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "IsAccountLeaf", "DORVOTRO_Accounting", 0);
            return false;
        }

        /// <summary>
        /// Copies the selected account's attributes from MyAccountProperties.Rows[0] into the entry
        /// row. Its cell writes happen while SecondSetValue is true, so none of them is validated
        /// again.
        /// </summary>
        private void SetRestOfAccountFields(DataRow CurrentRow)
        {
            CurrentRow["Account name"] = MyAccountProperties.Rows[0]["Name"].ToString();

            CurrentRow["Account close"] = MyAccountProperties.Rows[0]["Close"].ToString();
            CurrentRow["Account leaf"] = MyAccountProperties.Rows[0]["Leaf"].ToString();
            CurrentRow["Account type"] = MyAccountProperties.Rows[0]["Type"].ToString();
            CurrentRow["Account category"] = MyAccountProperties.Rows[0]["Category"].ToString();
            CurrentRow["Account nonbalance"] = MyAccountProperties.Rows[0]["Nonbalance"].ToString();
            CurrentRow["Account writeOff method"] = MyDORVOTRO_Tools.GetIntValue(MyAccountProperties.Rows[0]["WriteOff Method"].ToString());

            // The debtor/creditor ID is copied only when the account's Close value is nonzero. For
            // example, Close 0 nulls the cell, and Close 1 copies OA_DebitorCreditorID.
            if (MyDORVOTRO_Tools.GetIntValue(MyAccountProperties.Rows[0]["Close"].ToString()) == 0)
            {
                CurrentRow["OA_DebitorCreditorID"] = System.DBNull.Value;
            }
            else
            {
                CurrentRow["OA_DebitorCreditorID"] = MyAccountProperties.Rows[0]["OA_DebitorCreditorID"].ToString();
            }

            // An account with no item (an item ID of 0 or empty) stores null, not 0. SetOA_ItemsID
            // then reads this cell to decide whether to clear the stock cells.
            if (MyDORVOTRO_Tools.GetIntValue(MyAccountProperties.Rows[0]["OA_ItemsID"].ToString()) == 0)
            {
                CurrentRow["OA_ItemsID"] = System.DBNull.Value;
            }
            else
            {
                CurrentRow["OA_ItemsID"] = MyAccountProperties.Rows[0]["OA_ItemsID"].ToString();
            }

            CurrentRow["Item type"] = MyDORVOTRO_Tools.GetIntValue(MyAccountProperties.Rows[0]["Item type"].ToString());
            CurrentRow["Is person"] = MyDORVOTRO_Tools.GetBooleanValue(MyAccountProperties.Rows[0]["Is person"].ToString());
        }

        /// <summary>
        /// Resets only leaf, type, category, the debtor/creditor ID and the item ID. Account name,
        /// close, nonbalance, write-off method, Item type and Is person keep their previous values.
        /// </summary>
        private void ClearRestOfAccountFields(DataRow CurrentRow)
        {
            CurrentRow["Account leaf"] = 0;
            CurrentRow["Account type"] = 0;
            CurrentRow["Account category"] = 0;
            CurrentRow["OA_DebitorCreditorID"] = System.DBNull.Value;
            CurrentRow["OA_ItemsID"] = System.DBNull.Value;
        }

        /// <summary>
        /// Loads the item's base stock unit into the row. An item ID of 0 or empty clears the stock
        /// cells instead. On a failed lookup, GetItemInfo has already cleared them.
        /// </summary>
        private void SetOA_ItemsID(string NewValue, DataRow CurrentRow)
        {
            int _NewValue = MyDORVOTRO_Tools.GetIntValue(NewValue);

            if (_NewValue == 0)
            {
                ClearStockFields(CurrentRow);
                return;
            }

            if (GetItemInfo(_NewValue, CurrentRow) == false)
            {
                return;
            }

            // Resets the calculation type and puts in the item's base unit as both the entry unit
            // and the register unit. SetStockUnit then applies that unit ID to the row.
            CurrentRow["Amount calculation type"] = 0;
            CurrentRow["OA_StockUnitsID"] = MyItemProperties[0].Rows[0]["OA_StockUnitsID"];
            CurrentRow["Unit"] = MyItemProperties[0].Rows[0]["Unit"];

            CurrentRow["Has a double registration unit"] = MyItemProperties[0].Rows[0]["HasDoubleRegisterUnit"];
            CurrentRow["Register unit"] = MyItemProperties[0].Rows[0]["Unit"];
            if (SetStockUnit(MyDORVOTRO_Tools.GetIntValue(MyItemProperties[0].Rows[0]["OA_StockUnitsID"].ToString()), CurrentRow) == false)
            {
                return;
            }
        }

        /// <summary>
        /// Builds two queries for one item. The first reads the item with its base unit name and
        /// its sale unit name; the right joins keep the item row even when a unit is missing,
        /// leaving that name null. The second reads the item's related stock units with their
        /// register rates. Both results go into MyItemProperties, and SetOA_ItemsID reads the item
        /// from index 0.
        /// </summary>
        private bool GetItemInfo(int _ID, DataRow CurrentRow)
        {
            MyItemPropertiesStruct[0].SQL_SELECT_String = "SELECT [I].[Code],[I].[Name],[I].[OA_StockUnitsID],[I].[HasDoubleRegisterUnit],[I].[OA_StockUnitsID_SaleUnit],[S].[Unit] AS [Unit],[St].[Unit] AS [Sale unit] FROM [OA_StockUnits] AS [St] RIGHT JOIN ([OA_StockUnits] AS [S] RIGHT JOIN [OA_Items] AS [I] ON [S].[OA_StockUnitsID]=[I].[OA_StockUnitsID]) ON [St].[OA_StockUnitsID]=[I].[OA_StockUnitsID_SaleUnit] WHERE [I].[OA_ItemsID]=" + _ID;

            MyItemPropertiesStruct[1].SQL_SELECT_String = "SELECT [U].[StockRegisterRate],[U].[RelatedOA_StockUnitsID],[S].[Unit] FROM [OA_StockUnits] AS [S] RIGHT JOIN [OA_ItemStockUnits] AS [U] ON [S].[OA_StockUnitsID]=[U].[RelatedOA_StockUnitsID] WHERE [U].[OA_ItemsID]=" + _ID;

            // The first argument, UpdateAction.GetHashCode(), is passed where GetAccountInfo
            // passes 1.
            if (MyDORVOTRO_Tools.ReadDataFromDatabase(UpdateAction.GetHashCode(), MyItemPropertiesStruct, MyItemProperties, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout) == false)
            {
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Can not get data!", MyDORVOTRO_Tools.ErrorDescription, MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetItemInfo", "DORVOTRO_Accounting", 0);
                // The stock cells are cleared on a failed read, so the row never keeps units from
                // another item.
                ClearStockFields(CurrentRow);
                return false;
            }

            // The item is missing from the first query. Error 51111 names the ID, and the stock
            // cells are cleared.
            if (MyItemProperties[0].Rows.Count == 0)
            {
                ActiveDatabase.ErrorAdd(51111, "", "OA_ItemsID [" + _ID + "] " + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "GetItemInfo", "DORVOTRO_Accounting", 0);
                ClearStockFields(CurrentRow);
                return false;
            }

            return true;
        }
 
        /// <summary>
        /// Sets the stock unit by its name. The row must pass the stock account and cost centre
        /// checks, and the unit must be one SetStockUnit accepts for the current item. An empty
        /// value or "0" nulls OA_StockUnitsID and is accepted.
        /// </summary>
        private bool SetEntryUnit(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;

            // Only OA_StockUnitsID is nulled. The Unit cell itself becomes empty through the
            // accepted proposed value.
            if (NewValue == "0" || NewValue == "")
            {
                CurrentRow["OA_StockUnitsID"] = System.DBNull.Value;
                return true;
            }

            // The stock account and cost centre checks run before any lookup, so a refused row
            // never reaches the database.
            if (CheckStockAccont(NewValue, CurrentRow, "Unit") == false)
            {
                return false;
            }

            if (CheckCostCentre(NewValue, CurrentRow, "SetEntryUnit") == false)
            {
                return false;
            }

            // GetValue returns the ID as text, or an empty string for an unknown unit name, which
            // is rejected.
            string _NewValue = MyDORVOTRO_Tools.GetValue("OA_StockUnitsID", "OA_StockUnits", "Unit =N'" + NewValue.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

            // An unknown unit name is rejected without logging an error here.
            if (_NewValue == "")
            {
                return false;
            }

            // Reloads the current item's data into MyItemProperties, so SetStockUnit checks the
            // unit against this row's item and not against an item loaded earlier.
            if (GetItemInfo(MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString()), CurrentRow) == false)
            {
                return false;
            }

            if (SetStockUnit(int.Parse(_NewValue), CurrentRow) == false)
            {
                return false;
            }

            // Written only after SetStockUnit accepts the unit. The stock values are then
            // recomputed, and the amount after them, because the amount depends on those values.
            CurrentRow["OA_StockUnitsID"] = int.Parse(_NewValue);

            SetStockValues(CurrentRow);

            CalculateAmountByStockValues(CurrentRow);

            return true;
        }

        /// <summary>
        /// Unlike SetEntryUnit, there is no early return for an empty value. The stock account and
        /// cost centre checks run first even when the ID is being cleared.
        /// </summary>
        private bool SetEntryOA_StockUnitsID(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;

            if (CheckStockAccont(NewValue, CurrentRow, "OA_StockUnitsID") == false)
            {
                return false;
            }

            if (CheckCostCentre(NewValue, CurrentRow, "SetEntryOA_StockUnitsID") == false)
            {
                return false;
            }

            int _NewValue = MyDORVOTRO_Tools.GetIntValue(NewValue);

            // An ID of 0 clears the stock cells, but execution still continues to the stock value
            // and amount recalculation below.
            if (_NewValue == 0)
            {
                ClearStockFields(CurrentRow);
            }
            else
            {
                if (GetItemInfo(MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString()), CurrentRow) == false)
                {
                    return false;
                }

                if (SetStockUnit(_NewValue, CurrentRow) == false)
                {
                    return false;
                }
            }

            SetStockValues(CurrentRow);

            CalculateAmountByStockValues(CurrentRow);

            return true;
        }
                
        /// <summary>
        /// A blank or whitespace name is replaced by ActiveDatabase.RegisterCostCentre before the
        /// lookup. The name is matched as a Unicode literal with each quote doubled.
        /// </summary>
        private bool SetCostCentre(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;

            if (NewValue.Trim() == "")
            {
                NewValue = ActiveDatabase.RegisterCostCentre;
            }

            string _NewID = "";

            _NewID = MyDORVOTRO_Tools.GetValue("OA_CostCentreID", "OA_CostCentre", "Name =N'" + NewValue.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

            // An empty result means the name was not found or could not be read. Error 51052 is
            // logged and the edit is reverted.
            if (_NewID == "")
            {
                ActiveDatabase.ErrorAdd(51052, "", "[" + NewValue + "] <T>Record is not in table or user have no permissions to read this record.</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetCostCentre", "DORVOTRO_Accounting", 0);
                return false;
            }

            CurrentRow["OA_CostCentreID"] = int.Parse(_NewID);

            string _NewID2 = "";

            // A second lookup by the same name fetches the group. An empty result stores null
            // rather than 0.
            _NewID2 = MyDORVOTRO_Tools.GetValue("OA_CostCentreGroupID", "OA_CostCentre", "Name =N'" + NewValue.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

            if (_NewID2 == "")
            {
                CurrentRow["OA_CostCentreGroupID"] = System.DBNull.Value;
            }
            else
            {
                CurrentRow["OA_CostCentreGroupID"] = MyDORVOTRO_Tools.GetIntValue(_NewID2);
            }

            // The amount is recalculated after both cost centre IDs have been written.
            CalculateAmountByStockValues(CurrentRow);

            return true;
        }

        /// <summary>
        /// Takes an ID instead of a name. "0" or blank falls back to
        /// ActiveDatabase.OA_CostCentreID. The matching name is written into Cost centre, so the
        /// two cells stay consistent.
        /// </summary>
        private bool SetOA_CostCentreID(string NewValue, DataRow CurrentRow)
        {
            SecondSetValue = true;

            if (NewValue == "0" || NewValue.Trim() == "")
            {
                NewValue = ActiveDatabase.OA_CostCentreID.ToString();
            }

            string _NewValue = "";

            // The ID is passed through GetIntValue before it goes into the filter, so only its
            // integer form reaches the query.
            _NewValue = MyDORVOTRO_Tools.GetValue("Name", "OA_CostCentre", "OA_CostCentreID = " + MyDORVOTRO_Tools.GetIntValue(NewValue), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

            // A missing or unreadable ID logs error 51053, quoting the value after the default was
            // applied, and the edit is reverted.
            if (_NewValue == "")
            {
                ActiveDatabase.ErrorAdd(51053, "", "[" + NewValue + "] <T>Record is not in table or user have no permissions to read this record.</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetOA_CostCentreID", "DORVOTRO_Accounting", 0);
                return false;
            }

            CurrentRow["Cost centre"] = _NewValue;

            string _NewID2 = "";

            // The group is looked up by the name just found, not by the ID. Each name should
            // therefore match only one cost centre row.
            _NewID2 = MyDORVOTRO_Tools.GetValue("OA_CostCentreGroupID", "OA_CostCentre", "Name =N'" + _NewValue.Replace("'", "''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

            if (_NewID2 == "")
            {
                CurrentRow["OA_CostCentreGroupID"] = System.DBNull.Value;
            }
            else
            {
                CurrentRow["OA_CostCentreGroupID"] = MyDORVOTRO_Tools.GetIntValue(_NewID2);
            }

            // Recalculated last, as in SetCostCentre, once the name and group cells are set.
            CalculateAmountByStockValues(CurrentRow);

            return true;
        }
    }
}

/*
 * Deletes a supply document inside a database transaction, checks its header fields before a save,
 * and keeps its item lines consistent while they are edited. Item rows live in ItemsView and are
 * handled through DataTable events. OnTableNewRow presets a VAT rate, OnColumnChanging recomputes
 * price, amount, excise and VAT when one column changes, and OnRowDelete refreshes the totals. The
 * shared ResetingFlag field lets these handlers write other columns of the same row without
 * triggering themselves again. CalculateTotals sums the lines and RiseTotalsEvent passes the sums
 * to TotalsChangedEvent subscribers. Register-unit quantities come from the ratio of stock to
 * quantity in earlier transactions read from OA_Entries.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using GalmeBex;


namespace OA_BusinessObject
{
    public partial class SupplyOperation
    {
        //BEGIN MORIS GENERATED CODE
        public DataTable GetDataTableItems()
        {
            // Returns ItemsView itself rather than a copy, so callers edit the same table whose
            // column, new-row and delete events are handled below.
            return (ItemsView);
        }
        public DataTable GetDataTableTransactionEntries()
        {
            // Exposes the entries table of the linked BOTransaction object, which RealDelete also
            // deletes.
            return (BOTransaction.EntriesListView);
        }
        //END MORIS GENERATED CODE
        private bool RealDelete()
        {           
            // The same delete action drives the permission check, the struct permissions and, cast
            // to int, the one-to-many save call below.
            ActionTypeENUM UpdateAction = ActionTypeENUM.ActionType_Delete;
            // This check runs before any transaction is opened, so a refusal returns false with
            // nothing to roll back.
            if (ActiveDatabase.IsActionEnable((UpdateAction), ViewName, TableName, DataTable_) == false)
            {
                return (false);
            }

            // IsExternalDBTransaction is passed by ref, and every later rollback and the final
            // commit receive the same flag and transaction objects. The steps below therefore run
            // as one unit.
            MyDORVOTRO_Tools.DB_BeginTransaction(ref IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition,
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout);

            // Permissions for the delete action are applied to the save structures before they
            // reach SaveOneToManyDataToDatabase.
            ActiveDatabase.SetViewPermissionForStruct((int)(UpdateAction), MySaveDataToDatabase);

            // Asset information is released first. If that fails, the transaction is rolled back
            // and the delete stops before any rows are touched.
            if (Release_AssetsInformation() == false)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                return (false);
            }
            // Only the first save structure gets OnlyCheckPermissions set. The save call then runs
            // with the delete action, "Code" as its column argument and _ID by ref.
            MySaveDataToDatabase[0].OnlyCheckPermissions = true;
            if (MyDORVOTRO_Tools.SaveOneToManyDataToDatabase((int)UpdateAction, ref _ID, -1, "Code",
                    MySaveDataToDatabase, WorkingDataTable, ActiveDatabase.DBCeConnection, ActiveDatabase.oCeTrans, ActiveDatabase.DBConnection, ActiveDatabase.oTrans, ActiveDatabase.CommandTimeout, ActiveDatabase.MakeActionLog, ActiveDatabase.OA_UsersID,
                    this.GetType().Name) == false)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                // Only this failure path records an error here. RecordVisualizer's ID and document
                // number are put in front of the tool's error text so the log shows which document
                // failed.
                ActiveDatabase.ErrorAdd(MyDORVOTRO_Tools.ErrorNumber, "Error!", RecordVisualizer() + MyDORVOTRO_Tools.ErrorDescription,
                    MyDORVOTRO_Tools.ErrorCommand, ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                    this.GetType().Name, "RealDelete", "DORVOTRO_Administrate");
                return (false);
            }

            // ActionSource is set before Delete so the transaction object receives this class's
            // name along with the deletion.
            BOTransaction.ActionSource = GetType().Name;
            // The accounting transaction that shares this document's _ID is deleted last. A
            // failure rolls back the release and the save done above.
            if (BOTransaction.Delete(_ID, ActiveDatabase) == false)
            {
                MyDORVOTRO_Tools.DB_RollbackTransaction(IsExternalDBTransaction,  ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
                return (false);
            }

            // The commit is reached only after the release, the save and the transaction delete
            // have all returned true.
            MyDORVOTRO_Tools.DB_CommitTransaction(IsExternalDBTransaction, ActiveDatabase.isDBCompactEdition, ref ActiveDatabase.oCeTrans, ref ActiveDatabase.oTrans);
            return (true);
        }
        private string RecordVisualizer()
        {
            // For example, with _ID 15 and DocumentNumber "A-7" this gives IDFieldName followed by
            // "=15 [A-7]" and a newline.
            return (IDFieldName + "=" + _ID.ToString() + " [" + DocumentNumber + "]\n");
        }
        private bool CheckProperties(ActionTypeENUM UpdateAction)
        {
            // A non-zero sale price type is refused when LicenseManagerialAccounting is 0. Error
            // 51214 is logged and the remaining checks are skipped.
            if ((_OA_SalePriceTypesID != 0) && (ActiveDatabase.LicenseManagerialAccounting == 0))
            {
                ActiveDatabase.ErrorAdd(51214, "", "<T>The action is allowed without specifying the type of selling price.</T>\n" +
                    "<T>Sale price type</T> [" + _SalePriceType + "]",
                        "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                        this.GetType().Name, "ListRefresh", "DORVOTRO_Accounting");
                return (false);
            }
            // Deletes skip the transaction limit. Adds and updates count the OA_Transactions rows
            // whose IsStartBalance is 0.
            if ((ActiveDatabase.EvaluationCopy == true) && (UpdateAction != ActionTypeENUM.ActionType_Delete))
            {
                string Count = MyDORVOTRO_Tools.GetValue("SELECT COUNT(*) FROM OA_Transactions WHERE IsStartBalance=0", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                // An add fails once 200 such rows exist, since it would create the 201st. An
                // update fails only above 200, so a database holding exactly 200 can still edit
                // them.
                if (((UpdateAction == ActionTypeENUM.ActionType_Addnew) && (MyDORVOTRO_Tools.GetIntValue(Count) >= 200))
                    || ((UpdateAction == ActionTypeENUM.ActionType_Update) && (MyDORVOTRO_Tools.GetIntValue(Count) > 200)))
                {
                    ActiveDatabase.ErrorAdd(51205, "", "<T>You have reached the maximum number of transactions allowed.</T> (200)",
                            "", ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                            this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                    return (false);
                }
            }
            // Only -1, 0, 1 and 2 are accepted. Any other value logs error 51056 and stops
            // validation.
            switch (_DebitorCreditorVATType)
            {
                case -1:
                case 0:
                case 1:
                case 2:
                    break;
                default:
                    ActiveDatabase.ErrorAdd(51056, "", "<T>Wrong Debitor-Creditor VAT Type.</T> DebitorCreditorVATType=" + _DebitorCreditorVATType.ToString(), "", ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                    return false;
            }
            // Same range rule as the debitor-creditor type, applied to the owner VAT type and
            // reported with the same error number.
            switch (_OwnerVATType)
            {
                case -1:
                case 0:
                case 1:
                case 2:
                    break;
                default:
                    ActiveDatabase.ErrorAdd(51056, "", "<T>Wrong Owner VAT Type.</T> OwnerVATType=" + _OwnerVATType.ToString(), "", ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                    return false;
            }
            // The due date is checked only when set. Comparing .Date ignores the time part, so a
            // due date on the document day passes.
            if (IsDueDateNULL == false)
                if (DueDate.Date < DocumentDate.Date)
                {
                    ActiveDatabase.ErrorAdd(51234, "", "<T>Due date</T> [" + DueDate.ToString("dd.MM.yyyy") +
                        "] < <T>Document date</T> [" + DocumentDate.ToString("dd.MM.yyyy"),
                        "", ErrorTypeENUM.ErrorType_Permission, Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                        this.GetType().Name, "CheckProperties", "DORVOTRO_Accounting");
                    return (false);
                }
            return (true);
        }
        ///<Member Name="CalculateTotals">
        ///<Description>Calculate sum values and rise event (if exists) on change sum values</Description>
        ///</Member>
        public void CalculateTotals()
        {
            // All three totals restart from zero, so repeated calls never accumulate.
            _Amount = 0;
            _VAT = 0;
            _Excise = 0;

            foreach (DataRow CurrentRow in ItemsView.Rows)
            {
                // Deleted rows are skipped because reading their current field values throws a
                // DeletedRowInaccessibleException.
                if (CurrentRow.RowState != DataRowState.Deleted)
                {
                    // Each cell goes through ToString, Trim and GetDoubleValue with 8 as its
                    // second argument, so DBNull or text cells are read through the tool rather
                    // than cast.
                    _Amount += MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Amount"].ToString().Trim(), 8);
                    _VAT += MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["VAT"].ToString().Trim(), 8);
                    _Excise += MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Excise"].ToString().Trim(), 8);
                }
            }
        }
        private void RiseTotalsEvent()
        {
            // With no subscribers nothing happens, so neither AcceptChanges nor CalculateTotals
            // runs and the totals fields keep their old values.
            if (this.TotalsChangedEvent != null)
            {
                // AcceptChanges commits every pending edit in ItemsView. Deleted rows are removed
                // and the rest become Unchanged before summing, so RowState history is lost at
                // each totals refresh.
                ItemsView.AcceptChanges();
                CalculateTotals();
                this.TotalsChangedEvent(_Amount, _VAT, _Excise);
            }
        }
        private void OnRowDelete(object sender, DataRowChangeEventArgs args)
        {
            // Refreshes the totals after a row deletion. The AcceptChanges inside RiseTotalsEvent
            // runs only when someone is subscribed.
            RiseTotalsEvent();
            // A second AcceptChanges runs even without subscribers, so the deleted row is removed
            // from ItemsView in every case.
            ItemsView.AcceptChanges();
        }
        private int GenerateVATRate(int OwnerVATType, int ItemVATType, int DebitorCreditorVATType)
        {
            // The class VATRate is returned only when the owner and item VAT types are both 0 and
            // the debitor-creditor type is -1 or 0. For example (0, 0, 1) gives 0 and (0, 0, -1)
            // gives VATRate.
            if ((OwnerVATType != 0) || (ItemVATType != 0) || ((DebitorCreditorVATType != -1) && (DebitorCreditorVATType != 0)))
            {
                return 0;
            }
            return VATRate;
        }

        private double GeneratePriceWithoutVAT(int OwnerVATType, int ItemVATType, int DebitorCreditorVATType, double Price)
        {            
            // No buyer means the price is kept as given.
            if (BuyerID == 0)
            {
                return Price;
            }
            // VAT is stripped only for owner type 0, item type 0 and a debitor-creditor type of 1
            // or 2. All other combinations keep the price.
            if ((OwnerVATType != 0) || (ItemVATType != 0) || ((DebitorCreditorVATType != 1) && (DebitorCreditorVATType != 2)))
            {
                return Price;
            }
            // Divides out the class VATRate. For example, a price of 118 with VATRate 18 gives 118
            // / 1.18 = 100. The result is not rounded.
            return Price / (1 + (double)VATRate / 100);
        }
        private void OnTableNewRow(object sender, DataTableNewRowEventArgs args)
        {
            // The guard is raised so that writing VATRate on the new row is ignored by
            // OnColumnChanging.
            ResetingFlag = true;
            args.Row["VATRate"] = GenerateVATRate(_OwnerVATType, MyDORVOTRO_Tools.GetIntValue(args.Row["Item VAT type"].ToString()), _DebitorCreditorVATType);

            ResetingFlag = false;
        }
        private void OnColumnChanging(object sender, DataColumnChangeEventArgs args)
        {
            // Both locals start at 1 and are passed by ref to the Set and Check helpers below.
            double Quantity = 1;
            double Price = 1;

            // Writes made by this handler to other columns fire this event again. While the guard
            // is up, those nested calls return at once instead of cascading.
            if (ResetingFlag == true)
            {
                return;
            }

            try
            {
                switch (args.Column.ColumnName)
                {
                    case "OA_ItemsID":
                        // When the item cannot be set, ProposedValue is replaced by the current
                        // cell value, so the column keeps its old item. The recalculation below
                        // still runs.
                        if (SetOA_ItemsID(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            ResetingFlag = true;
                        }
                        // The guard is raised in both outcomes before the dependent columns are
                        // rewritten.
                        ResetingFlag = true;
                        // The row price, as it stands after SetOA_ItemsID, is passed through
                        // GeneratePriceWithoutVAT using the row's item VAT type.
                        args.Row["Price"] = GeneratePriceWithoutVAT(_OwnerVATType, MyDORVOTRO_Tools.GetIntValue(args.Row["Item VAT type"].ToString()), _DebitorCreditorVATType, MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString(), 8));

                        // With a zero quantity, Excise and Amount keep their previous values.
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) != 0)
                        {
                            args.Row["Excise"] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8)
                                * MyDORVOTRO_Tools.GetDoubleValue(args.Row["ExciseRate"].ToString(), 8)), 2);
                            args.Row["Amount"] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8)
                                * MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString(), 8)), 2);
                        }
                        // VAT is cleared first, so it stays 0 whenever the recomputed VATRate is
                        // 0.
                        args.Row["VAT"] = 0;
                        args.Row["VATRate"] = GenerateVATRate(_OwnerVATType, MyDORVOTRO_Tools.GetIntValue(args.Row["Item VAT type"].ToString()), _DebitorCreditorVATType);

                        // VAT is taken out of a VAT-inclusive amount as Amount / (1 + 100 /
                        // VATRate). For example, Amount 118 at rate 18 gives 118 / 6.5556 = 18.00,
                        // rounded to 2 places.
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8) != 0)
                        {
                            args.Row["VAT"] =
                                Math.Round((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(), 8)) / (1 + 100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8)), 2);
                        }
                        // A successful item change clears ErrorPointer before the totals refresh.
                        args.Row["ErrorPointer"] = 0;
                        RiseTotalsEvent();
                        break;
                    case "Code":
                        // The same steps as for OA_ItemsID follow, but the item is resolved from
                        // the typed code through SetItem.
                        if (SetItem(args.ProposedValue.ToString(), args.Row) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            ResetingFlag = true;
                        }
                        ResetingFlag = true;
                        args.Row["Price"] = GeneratePriceWithoutVAT(_OwnerVATType, MyDORVOTRO_Tools.GetIntValue(args.Row["Item VAT type"].ToString()), _DebitorCreditorVATType, MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString(), 8));

                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) != 0)
                        {
                            args.Row["Excise"] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8)
                                * MyDORVOTRO_Tools.GetDoubleValue(args.Row["ExciseRate"].ToString(), 8)), 2);
                            args.Row["Amount"] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8)
                                * MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString(), 8)),2);
                        }
                        args.Row["VAT"] = 0;
                        args.Row["VATRate"] = GenerateVATRate(_OwnerVATType, MyDORVOTRO_Tools.GetIntValue(args.Row["Item VAT type"].ToString()), _DebitorCreditorVATType);

                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8) != 0)
                        {
                            args.Row["VAT"] =
                                Math.Round((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(), 8)) / (1 + 100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8)),2);
                        }
                        
                        args.Row["ErrorPointer"] = 0;
                        RiseTotalsEvent();
                        break;
                    case "Unit":
                        // Unit changes go through SetUnit. Unlike the item cases, VATRate is not
                        // recomputed and Excise is left unchanged.
                        if (SetUnit(args.ProposedValue.ToString(), args.Row, ref Quantity, ref Price) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            ResetingFlag = true;
                        }
                        ResetingFlag = true;
                        // The current Price is copied into "Item sale price in sale currency and
                        // unit" so the two columns match after the unit switch.
                        args.Row["Item sale price in sale currency and unit"] = args.Row["Price"];

                        // Amount is recomputed only for a non-zero quantity, rounded to 2 places.
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) != 0)
                            args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) *
                                MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString(), 8), 2);

                        args.Row["VAT"] = 0;
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8) != 0)
                        {
                            args.Row["VAT"] =
                                Math.Round((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(), 8)) / (1 + 100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8)), 2);
                        }
                        RiseTotalsEvent();
                        break;
                    case "OA_StockUnitsID":
                        // Same steps as the Unit case, with the unit given by its ID through
                        // SetOA_StockUnitsID.
                        if (SetOA_StockUnitsID(args.ProposedValue.ToString(), args.Row, ref Quantity, ref Price) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            ResetingFlag = true;
                        }
                        ResetingFlag = true;
                        args.Row["Item sale price in sale currency and unit"] = args.Row["Price"];

                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) != 0)
                            args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) *
                                MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString(), 8), 2);

                        args.Row["VAT"] = 0;
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8) != 0)
                        {
                            args.Row["VAT"] =
                                Math.Round((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(), 8)) / (1 + 100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8)), 2);
                        }
                        RiseTotalsEvent();
                        break;
                    case "Quantity":
                        // Quantity, Price, Amount, ExciseRate, Excise, VATRate and VAT changes all
                        // first pass the proposed value to CheckOA_ItemsID, and revert it when
                        // that returns false.
                        if (CheckOA_ItemsID(args.ProposedValue.ToString(), args.Row, ref Quantity, ref Price) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            ResetingFlag = true;
                        }
                        ResetingFlag = true;
                        // The parsed quantity is written into the row while the guard is up, so
                        // the Excise, Amount and register-unit steps below use the new value.
                        args.Row["Quantity"] = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8);
                        // Register-unit quantity follows the new quantity. See CalculateStock.
                        CalculateStock(args.ProposedValue.ToString(), args.Row);

                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) != 0)
                        {
                            args.Row["Excise"] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) 
                                * MyDORVOTRO_Tools.GetDoubleValue(args.Row["ExciseRate"].ToString(), 8)), 2);
                            args.Row["Amount"] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8)
                                * MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString(), 8)),2);
                        }
                        args.Row["VAT"] = 0;
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8) != 0)
                        {
                            args.Row["VAT"] =
                                Math.Round((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(), 8)) / (1 + 100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8)), 2);
                        }
                        args.Row["ErrorPointer"] = 0;
                        RiseTotalsEvent();
                        break;
                    case "Price":

                        if (CheckOA_ItemsID(args.ProposedValue.ToString(), args.Row, ref Quantity, ref Price) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            ResetingFlag = true;
                        }
                        ResetingFlag = true;
                        // The new price is written first, so Amount is computed from it. A zero
                        // quantity leaves Amount as it was.
                        args.Row["Price"] = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8);

                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) != 0)
                            args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) *
                                MyDORVOTRO_Tools.GetDoubleValue(args.Row["Price"].ToString(), 8), 2);

                        args.Row["VAT"] = 0;
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8) != 0)
                        {
                            args.Row["VAT"] =
                                Math.Round((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(), 8)) / (1 + 100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8)), 2);
                        }
                        RiseTotalsEvent();
                        break;
                    case "Amount":
                        if (CheckOA_ItemsID(args.ProposedValue.ToString(), args.Row, ref Quantity, ref Price) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            ResetingFlag = true;
                        }
                        ResetingFlag = true;
                        // Amount is the driver here and is rounded to 2 places. Price is then
                        // derived from it instead of the reverse.
                        args.Row["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8), 2);
                        // Price falls back to 0 when quantity is 0, so no division by zero
                        // happens.
                        args.Row["Price"] = 0;
                        // The unit price is back-computed unrounded. For example, Amount 250 with
                        // Quantity 4 gives Price 62.5.
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) != 0)
                            args.Row["Price"] = MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(), 8) /
                                MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8);

                        args.Row["VAT"] = 0;
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8) != 0)
                        {
                            args.Row["VAT"] =
                                Math.Round((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(), 8)) / (1 + 100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8)), 2);
                        }
                        RiseTotalsEvent();
                        break;
                    case "ExciseRate":
                        if (CheckOA_ItemsID(args.ProposedValue.ToString(), args.Row, ref Quantity, ref Price) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            ResetingFlag = true;
                        }
                        ResetingFlag = true;
                        // Only Excise is recalculated from the new rate. Amount and VAT are left
                        // as they are.
                        args.Row["ExciseRate"] = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8);
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) != 0)
                        {
                            args.Row["Excise"] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8)
                                * MyDORVOTRO_Tools.GetDoubleValue(args.Row["ExciseRate"].ToString(), 8)), 2);
                        }
                        RiseTotalsEvent();
                        break;
                    case "Excise":
                        if (CheckOA_ItemsID(args.ProposedValue.ToString(), args.Row, ref Quantity, ref Price) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            ResetingFlag = true;
                        }
                        ResetingFlag = true;
                        // Excise is rounded to 2 places and becomes the driver. ExciseRate is
                        // reset to 0 and then back-computed when quantity is non-zero, for example
                        // Excise 30 over Quantity 12 gives 2.5.
                        args.Row["Excise"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8), 2);
                        args.Row["ExciseRate"] = 0;
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8) != 0)
                            args.Row["ExciseRate"] = MyDORVOTRO_Tools.GetDoubleValue(args.Row["Excise"].ToString(), 8) /
                                MyDORVOTRO_Tools.GetDoubleValue(args.Row["Quantity"].ToString(), 8);
                        
                        // This case lowers the guard itself and does not call RiseTotalsEvent, so
                        // the totals are not refreshed by an excise edit.
                        ResetingFlag = false;
                        break;
                    case "VATRate":
                        if (CheckOA_ItemsID(args.ProposedValue.ToString(), args.Row, ref Quantity, ref Price) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            ResetingFlag = true;
                        }
                        ResetingFlag = true;
                        // A typed rate overrides the one from GenerateVATRate. A rate of 0 sets
                        // VAT to 0 instead of dividing by it.
                        args.Row["VATRate"] = MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8);
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8) != 0)
                        {
                            args.Row["VAT"] =
                                Math.Round((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(), 8)) / (1 + 100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8)), 2);
                        }
                        else
                            args.Row["VAT"] = 0;

                        RiseTotalsEvent();
                        break;
                    case "VAT":
                        if (CheckOA_ItemsID(args.ProposedValue.ToString(), args.Row, ref Quantity, ref Price) == false)
                        {
                            args.ProposedValue = args.Row[args.Column.ColumnName];
                            ResetingFlag = true;
                        }
                        ResetingFlag = true;
                        // A manual VAT value is kept after rounding to 2 places and is not checked
                        // against Amount or VATRate.
                        args.Row["VAT"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(args.ProposedValue.ToString(), 8), 2);
                        RiseTotalsEvent();
                        break;
                    case "RS item code":
                        // Re-entering the same code does nothing, which avoids an extra lookup.
                        if(args.ProposedValue.ToString()==args.Row["RS item code"].ToString())
                            break;
                        // A blank code clears the name and unit without a lookup. The guard is not
                        // raised here, and neither column has a case below.
                        if (args.ProposedValue.ToString().Trim() == "")
                        {
                            args.Row["RS item name"] = "";
                            args.Row["RS item unit"] = "";
                            break;
                        }

                        // The guard stays up while many columns are copied in, so writing Code,
                        // Price or VATRate does not run their own handlers and item lookups.
                        ResetingFlag = true;
                        DataTable RSItemTable = GetDataTableByRSItemCode(args.ProposedValue.ToString(), ActiveDatabase);
                        // When the lookup finds nothing, the row keeps all its previous values.
                        if (RSItemTable.Rows.Count <= 0)
                            break;
                        // Only the first matching row is used. It supplies the item, unit, price,
                        // rates, VAT types and account in one step.
                        args.Row["OA_ItemsID"] = RSItemTable.Rows[0]["OA_ItemsID"];
                        args.Row["OA_StockUnitsID"] = RSItemTable.Rows[0]["OA_StockUnitsID"];
                        args.Row["RS item name"] = RSItemTable.Rows[0]["Seller item"];
                        args.Row["RS item unit"] = RSItemTable.Rows[0]["Seller unit"];
                        args.Row["RS item VAT type"] = RSItemTable.Rows[0]["RSItemVATType"];
                        args.Row["Code"] = RSItemTable.Rows[0]["Item code"];
                        args.Row["Item"] = RSItemTable.Rows[0]["Item name"];
                        args.Row["Unit"] = RSItemTable.Rows[0]["Stock unit"];
                        args.Row["Price"] = RSItemTable.Rows[0]["Price"];
                        args.Row["VATRate"] = RSItemTable.Rows[0]["VATRate"];
                        args.Row["ExciseRate"] = RSItemTable.Rows[0]["ExciseRate"];
                        args.Row["Item type"] = RSItemTable.Rows[0]["Item type"];
                        args.Row["Item VAT type"] = RSItemTable.Rows[0]["VAT type"];
                        args.Row["OA_AccountsID"] = RSItemTable.Rows[0]["OA_AccountsID"];
                        args.Row["Register parent account"] = RSItemTable.Rows[0]["Account"];
                        break;
                    case "Register parent account":
                        ResetingFlag = true;
                        // The typed account text is escaped with CorrectForTSQLLike and looked up
                        // in OA_Accounts. The returned ID is parsed with GetIntValue.
                        args.Row["OA_AccountsID"] = MyDORVOTRO_Tools.GetIntValue(
                            MyDORVOTRO_Tools.GetValue("SELECT [OA_AccountsID] FROM [OA_Accounts] WHERE [Account] = N'" + MyDORVOTRO_Tools.CorrectForTSQLLike(args.ProposedValue.ToString()) + "'",
                            ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                        // An unknown account leaves OA_AccountsID at 0, so the text column is also
                        // cleared.
                        if (MyDORVOTRO_Tools.GetIntValue(args.Row["OA_AccountsID"].ToString()) == 0)
                        {
                            args.Row["Register parent account"] = "";
                            break;
                        }
                        break;
                    case "OA_AccountsID":
                        ResetingFlag = true;
                        // The reverse lookup fills the account text from the ID, which is forced
                        // to an integer before it is put into the query.
                        args.Row["Register parent account"] = MyDORVOTRO_Tools.GetValue("SELECT [Account] FROM [OA_Accounts] WHERE [OA_AccountsID] = " + MyDORVOTRO_Tools.GetIntValue(args.ProposedValue.ToString()).ToString(),
                            ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
                        break;
                    case "RS item VAT type":
                        ResetingFlag = true;
                        args.Row["RS item VAT type"] = args.ProposedValue;
                        // Rows without an OA item take their VAT rate from the RS item VAT type.
                        // Rows with an item keep using the item's own VAT type.
                        if (MyDORVOTRO_Tools.GetIntValue(args.Row["OA_ItemsID"].ToString()) == 0)
                            args.Row["VATRate"] = GenerateVATRate(_OwnerVATType, MyDORVOTRO_Tools.GetIntValue(args.Row["RS item VAT type"].ToString()), _DebitorCreditorVATType);
                        else
                            args.Row["VATRate"] = GenerateVATRate(_OwnerVATType, MyDORVOTRO_Tools.GetIntValue(args.Row["Item VAT type"].ToString()), _DebitorCreditorVATType);

                        args.Row["VAT"] = 0;
                        if (MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8) != 0)
                        {
                            args.Row["VAT"] =
                                Math.Round((MyDORVOTRO_Tools.GetDoubleValue(args.Row["Amount"].ToString(), 8)) / (1 + 100 / MyDORVOTRO_Tools.GetDoubleValue(args.Row["VATRate"].ToString(), 8)), 2);
                        }

                        RiseTotalsEvent();

                        break;
                }
            }
            catch { }

            // Reached after every processed change, including when the empty catch has swallowed
            // an exception that cut a case short, so the next user edit is handled.
            ResetingFlag = false;
        }
        private void CalculateStock(string NewValue, DataRow CurrentRow)
        {
            // Items without a double registration unit always get 0 in "Quantity in register
            // unit".
            if (MyDORVOTRO_Tools.GetBooleanValue(CurrentRow["Has a double registration unit"].ToString()) == false)
            {
                CurrentRow["Quantity in register unit"] = 0;
                return;
            }

            double Stock = 0;
            // The item account under the row's parent account, this document's cost centre and
            // that cost centre's group ID from OA_CostCentre are resolved before the proportional
            // stock calculation.
            CalculateAvarageStockByQuantity(MyAccount.GetAccountByParent(MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_AccountsID"].ToString()), AccountCategoryENUM.Item,
                                            MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString()), ActiveDatabase, true, false),
                                            _OA_CostCentreID,
                                            MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("OA_CostCentreGroupID", "OA_CostCentre", "WHERE OA_CostCentreID=" + _OA_CostCentreID,
                                            ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout,
                                            ActiveDatabase.oCeTrans, ActiveDatabase.oTrans)),
                                            MyDORVOTRO_Tools.GetDoubleValue(NewValue, 8),
                                            ref Stock);
            // The derived value is written straight into the row, which is already guarded by the
            // caller's ResetingFlag.
            CurrentRow["Quantity in register unit"] = Stock;
        }
        private bool CalculateAvarageStockByQuantity(int OA_AccountsID, int OA_CostCentreID, int OA_CostCentreGroupID,
                                                        double Quantity, ref double Stock)
        {
            // Stock is reset at the start, so a failed or empty query leaves 0 rather than an
            // earlier value.
            Stock = 0;
            DataTable DT = new DataTable();

            MyDORVOTRO_Tools.FillDataTableFromDatabase(AvarageStockSQL_Command_FromPrevTrnsaction(OA_AccountsID, OA_CostCentreID, OA_CostCentreGroupID), DT,
                ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);

            // The ratio is used only when a row came back and both sums are non-zero, which also
            // prevents division by zero.
            if ((DT.Rows.Count > 0) && (MyDORVOTRO_Tools.GetDoubleValue(DT.Rows[0]["Stock"].ToString(), 8) != 0) && (MyDORVOTRO_Tools.GetDoubleValue(DT.Rows[0]["Quantity"].ToString(), 8) != 0))
            {
                // Stock scales with quantity by the earlier ratio. For example, earlier sums of
                // Stock 50 and Quantity 100 with a new Quantity of 10 give 10 × 50 / 100 = 5.
                Stock = Math.Round( Quantity * MyDORVOTRO_Tools.GetDoubleValue(DT.Rows[0]["Stock"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(DT.Rows[0]["Quantity"].ToString(), 8), 8);
            }
            Stock = Math.Round(Stock, 8);
            // Always returns true. Callers learn about missing history only through Stock being 0.
            return (true);
        }
        private string AvarageStockSQL_Command_FromPrevTrnsaction(int OA_AccountsID, int OA_CostCentreID, int OA_CostCentreGroupID)
        {
            // A positive group ID sums entries across every cost centre in that group. Entries
            // flagged TransferWithinCostCentreGroup are excluded, while 0 or NULL counts.
            if (OA_CostCentreGroupID > 0)
            {
                return (
                    "SELECT SUM([E].[Stock]) as [Stock],SUM([E].[Quantity]) as [Quantity] FROM [OA_CostCentre] AS [W] " +
                    "INNER JOIN ([OA_Transactions] AS [T] INNER JOIN [OA_Entries] AS [E] " + GetTransactionJoin() +
                    ")ON [W].[OA_CostCentreID]=[E].[OA_CostCentreID] AND [W].[OA_CostCentreGroupID]=" + OA_CostCentreGroupID + 
                    " WHERE ([E].[TransferWithinCostCentreGroup]=0 OR [E].[TransferWithinCostCentreGroup] IS NULL) AND [E].[OA_AccountsID]=" + OA_AccountsID.ToString());
            }

            // Without a group, only entries of the single cost centre are summed. In both queries
            // the account is fixed and the transaction filter comes from GetTransactionJoin.
            return (
                "SELECT SUM([E].[Stock]) as [Stock],SUM([E].[Quantity]) as [Quantity] FROM [OA_Transactions] AS [T] INNER JOIN [OA_Entries] AS [E] " +
                GetTransactionJoin() + 
                "WHERE [E].[OA_AccountsID]=" + OA_AccountsID.ToString() + " AND [E].[OA_CostCentreID]=" + OA_CostCentreID);
        }
        //BEGIN MORIS GENERATED CODE
        private string GetTransactionJoin()
        {
            // Only transactions with Delay 0 count. For a saved document (ID > 0), earlier dates
            // count except itself, and on the same date only lower IDs count. For example,
            // document 40 includes 30 but not 45 on its own date. A new document includes
            // everything up to its date.
            return (" ON [T].[OA_TransactionsID]=[E].[OA_TransactionsID] AND [T].[Delay]=0 " +
                (ID > 0 ?
                    " AND (([T].[TransactionDate]<" + MyDORVOTRO_Tools.SQLDateTime(DocumentDate, ActiveDatabase.isDBCompactEdition) + " AND [T].[OA_TransactionsID]<>" + _ID.ToString() + ") OR ([T].[TransactionDate]=" + MyDORVOTRO_Tools.SQLDateTime(DocumentDate, ActiveDatabase.isDBCompactEdition) +
                    " AND [T].[OA_TransactionsID]<" + _ID.ToString() + " )) " :
                    " AND [T].[TransactionDate]<=" + MyDORVOTRO_Tools.SQLDateTime(DocumentDate, ActiveDatabase.isDBCompactEdition)));
        }
        public DataTable GetDataTableByRSItemCode(string RSItemCode, DataBase pActiveDataBase)
        {
            // The table is created once and reused, so every call returns the same DataTable
            // object.
            if (this.ItemDT == null)
            {
                this.ItemDT = new DataTable();
            }

            // The helper fills ItemDT for the given code, passing this document's _ID.
            MyTools.GetDataTableByRSItemCode(RSItemCode, ItemDT, pActiveDataBase, _ID);                               
            return ItemDT;
        }
        //END MORIS GENERATED CODE
    }
}

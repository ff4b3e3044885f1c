/*
 * Turns a supply document's item rows into the ledger entries of its transaction.
 * CreateTransactionEntries first calls CheckInputsForTransaction, then fills
 * BOTransaction.EntriesListView. It adds a buyer debit, income credits split by VAT treatment, VAT
 * and excise credits, and free-supply entries. It then adds stock write-off rows for items of type
 * 0 and asset-disposal rows for items of type 1. The method reads ItemsView, the account IDs and
 * rate fields of the partial class, and the shared AccountDatatable and MyDPCCstruct.
 * TransactionsIDMessage builds the transaction-ID suffix for error texts.
 */
using GalmeBex;

using System;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Reflection;

namespace OA_BusinessObject
{
    public partial class SupplyOperation
    {
        #region Methods

        /// <summary>
        /// Returns false when validation fails or when a fixed-asset balance lookup fails,
        /// otherwise true. The entry list is cleared and rebuilt on every call, so it can be run
        /// again after ItemsView changes. Row order is fixed: the buyer debit comes first at index
        /// 0, then the optional summary rows, then the inventory rows, then the fixed-asset rows.
        /// </summary>
        public bool CreateTransactionEntries()
        {
            // Validation runs before anything is cleared, so a failed check leaves the existing
            // entries and transaction header untouched.
            if (!CheckInputsForTransaction()) return false;

            // Gross total of all items, including VAT, excise and free-supply amounts; it becomes
            // the single debit on the buyer's account.
            double AmountSUM = 0.0; //Obseg s DDV-jem
            // Net amounts routed to the zero-VAT income account (buyer or item VAT type 1).
            double IncomesAmountSum = 0.0; //Obseg neobdavčenega prometa
            // Net amounts routed to the untaxed income account (buyer or item VAT type 2).
            double UntaxedAmountSum = 0.0; //Obseg prometa brez pravice do odbitka DDV
            // Net amounts routed to the regular supply income account: items carrying VAT, plus
            // zero-VAT items that fall into a VAT-payer case.
            double CorrectTaxAmountSUM = 0.0;
            // Gross amount of rows flagged "Free supply"; it is counted in AmountSUM as well and
            // is later moved from the buyer to the free-supply expense account.
            double FreeSupplyAmountSUM = 0.0;
            double ItemVATAmountSUM = 0.0;
            double ExciseAmountSUM = 0.0;

            // VAT type read from the current item, used only when the owner is type 0 and the
            // buyer type is neither 1 nor 2.
            int _o_tax_type = 0;
            // Net amount of the current item: Amount minus VAT minus Excise.
            double _hamount = 0.0;
            // Holds the buyer's sub-account until the fixed-asset loop reuses it for asset and
            // wear accounts. The free-supply block reads the buyer value, so it must stay before
            // that loop.
            int _a_parent_id;

            int _index;
            // Running index written to ManagerialEntriesIndex of per-item rows. It is shared
            // across the inventory and fixed-asset loops, so numbering continues from one loop
            // into the next, for example 0,1 for two stock items and then 2 for the first asset.
            int _write_off_amount_index = 0;

            // Removes the old rows so the buyer debit added below lands at row index 0.
            if (BOTransaction.EntriesListView.Rows.Count > 0) BOTransaction.EntriesListView.Clear();

            // The column is added only once, so repeated calls on the same table do not fail on a
            // duplicate column name.
            if (!BOTransaction.EntriesListView.Columns.Contains("ManagerialEntriesIndex")) BOTransaction.EntriesListView.Columns.Add(new DataColumn("ManagerialEntriesIndex", typeof(int)));

            BOTransaction.TransactionDate = _DocumentDate;
            BOTransaction.TransactionComment = DocumentComment.Trim();
            BOTransaction.TransactionDocumentNumber = DocumentNumber.ToString();
            BOTransaction.TransactionTypeGUID = this.GUID;
            BOTransaction.TransactionDelay = false;

            // Totals are gathered in one pass over every item row. Amounts are parsed from their
            // string form with 8 decimal places.
            for (_index = 0; _index < ItemsView.Rows.Count; _index++)
            {
                AmountSUM += MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[_index]["Amount"].ToString(), 8);
                ItemVATAmountSUM += MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[_index]["VAT"].ToString(), 8);
                ExciseAmountSUM += MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[_index]["Excise"].ToString(), 8);
                // Example: Amount 122, VAT 20, Excise 2 gives a net of 100. That net is the part
                // credited to an income account, while VAT and excise get their own credit rows.
                _hamount = MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[_index]["Amount"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[_index]["VAT"].ToString(), 8) - MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[_index]["Excise"].ToString(), 8);
                _o_tax_type = MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[_index]["Item VAT type"].ToString());
                // A free-supply item still adds to AmountSUM, VAT and the income sums like any
                // other item. Its gross amount is also collected here for the offsetting entries.
                if (MyDORVOTRO_Tools.GetBooleanValue(ItemsView.Rows[_index]["Free supply"].ToString())) FreeSupplyAmountSUM += MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[_index]["Amount"].ToString(), 8);

                // Any item with non-zero VAT goes to regular supply income, whatever the owner or
                // buyer VAT type is.
                if (MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[_index]["VAT"].ToString(), 8) != 0)
                {
                    CorrectTaxAmountSUM += _hamount;
                }
                else
                {
                    // Only VAT-free items reach this choice. An owner of type 0 routes them by
                    // buyer type and then by item type; every other owner type sends them to
                    // regular supply income.
                    switch (OwnerVATType) //Da OwnerVATType=1 ali OwnerVATType=2, to je Nezavezanec
                    {
                        case 0: //VAT payer:
                            // A buyer VAT type of 1 or 2 decides the account for all of the
                            // buyer's zero-VAT items. Any other buyer type falls back to the
                            // item's own VAT type.
                            switch (this.DebitorCreditorVATType)
                            {
                                case 1: //Untaxed person
                                    IncomesAmountSum += _hamount;
                                    break;
                                case 2: //Company with special regusing of use of input VAT
                                    UntaxedAmountSum += _hamount;
                                    break;
                                default: //Berem iz artikla
                                    // Item VAT types 0, 1 and 2 map to regular, zero-VAT and
                                    // untaxed income respectively.
                                    switch (_o_tax_type)
                                    {
                                        case 0: //VAT payer
                                            CorrectTaxAmountSUM += _hamount;
                                            break;
                                        case 1: //Untaxed person
                                            IncomesAmountSum += _hamount;
                                            break;
                                        case 2: //Company with special regusing of use of input VAT
                                            UntaxedAmountSum += _hamount;
                                            break;
                                        default:
                                            break;
                                    }
                                    
                                    break;
                            }  
                            break;
                        default:
                            // Owner types other than 0 send zero-VAT items to regular supply
                            // income as well.
                            CorrectTaxAmountSUM += _hamount;
                            break;
                    }

                }


            }

            // The buyer's sub-account is resolved under _OA_ParentForBuyerAccountsID for BuyerID;
            // the same account is credited again in the free-supply block.
            DataRow NewDR;

            //Prva temeljnica, vnos v breme kupcu:
            _a_parent_id = MyAccount.GetAccountByParent(_OA_ParentForBuyerAccountsID, AccountCategoryENUM.DebitorCreditor, this.BuyerID, ActiveDatabase, true, false);

            // The first row is always the buyer debit, which is why it can be addressed as
            // Rows[0].
            NewDR = BOTransaction.EntriesListView.NewRow();
            BOTransaction.EntriesListView.Rows.Add(NewDR);
            // Summary rows get -1 in ManagerialEntriesIndex; only per-item write-off rows carry a
            // real index.
            BOTransaction.EntriesListView.Rows[0]["ManagerialEntriesIndex"] = -1;
            BOTransaction.EntriesListView.Rows[0]["OA_AccountsID"] = _a_parent_id;
            BOTransaction.EntriesListView.Rows[0]["OA_CostCentreID"] = this.OA_CostCentreID;
            BOTransaction.EntriesListView.Rows[0]["OA_CurrenciesID"] = _OA_CurrenciesID;
            // Gross debit to the buyer. Example: one item of 122 with VAT 22 debits the buyer 122,
            // credits supply income 100 and credits payable VAT 22.
            BOTransaction.EntriesListView.Rows[0]["Debit amount"] = AmountSUM;

            // Rate fields are set only when the document has a fixed rate; otherwise the row keeps
            // whatever defaults the table supplies.
            if (_IsRateFixed == true)
            {
                BOTransaction.EntriesListView.Rows[0]["Is rate fixed"] = true;
                BOTransaction.EntriesListView.Rows[0]["Rate"] = _Rate;
            }


            //Drugi temeljnica, s pravico do odbitka DDV:
            if (CorrectTaxAmountSUM != 0.0)
            {
                // Each summary row below is appended and then addressed as the last row
                // (Rows.Count - 1). It is added only when its sum is non-zero, so no zero-amount
                // rows appear.
                NewDR = BOTransaction.EntriesListView.NewRow();
                BOTransaction.EntriesListView.Rows.Add(NewDR);
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["ManagerialEntriesIndex"] = -1;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_AccountsID"] = _OA_IncomesAccountForSupplyID;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CostCentreID"] = this.OA_CostCentreID;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Credit amount"] = CorrectTaxAmountSUM;

                if (_IsRateFixed == true)
                {
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Is rate fixed"] = true;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Rate"] = _Rate;
                }

            }

            
            //Tretja temeljnica, kupec je neobdavčena oseba:
            if (IncomesAmountSum != 0.0)
            {
                // Credit to the zero-VAT income account for the net amounts collected in
                // IncomesAmountSum.
                NewDR = BOTransaction.EntriesListView.NewRow();
                BOTransaction.EntriesListView.Rows.Add(NewDR);
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["ManagerialEntriesIndex"] = -1;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_AccountsID"] = _OA_IncomesAccountForZeroVATID;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CostCentreID"] = this.OA_CostCentreID;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Credit amount"] = IncomesAmountSum;

                if (_IsRateFixed == true)
                {
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Is rate fixed"] = true;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Rate"] = _Rate;
                }

            }


            //Četrta temeljnica, brez pravice do odbitka DDV kupec je podjetje z posebej uvedenim režimom:
            if (UntaxedAmountSum != 0.0)
            {
                // Credit to the untaxed income account for the net amounts collected in
                // UntaxedAmountSum.
                NewDR = BOTransaction.EntriesListView.NewRow();
                BOTransaction.EntriesListView.Rows.Add(NewDR);
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["ManagerialEntriesIndex"] = -1;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_AccountsID"] = _OA_IncomesAccountForUntaxedID;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CostCentreID"] = this.OA_CostCentreID;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Credit amount"] = UntaxedAmountSum;

                if (_IsRateFixed == true)
                {
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Is rate fixed"] = true;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Rate"] = _Rate;
                }

            }

            //Peta temeljnica, obračunan DDV za postavke na dokumentu:
            if (ItemVATAmountSUM > 0.0)
            {
                // Payable VAT is posted only for a positive total. Negative VAT totals produce no
                // VAT row, unlike the income rows, which test only for non-zero.
                NewDR = BOTransaction.EntriesListView.NewRow();
                BOTransaction.EntriesListView.Rows.Add(NewDR);
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["ManagerialEntriesIndex"] = -1;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_AccountsID"] = OA_PayableVATAccountsID;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CostCentreID"] = this.OA_CostCentreID;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Credit amount"] = ItemVATAmountSUM;

                if (_IsRateFixed == true)
                {
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Is rate fixed"] = true;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Rate"] = _Rate;
                }

            }

            //Šesta temeljnica, obračunana trošarina za postavke na dokumentu:
            if (ExciseAmountSUM > 0.0)
            {
                // Payable excise follows the same rule as VAT: a row appears only for a positive
                // total.
                NewDR = BOTransaction.EntriesListView.NewRow();
                BOTransaction.EntriesListView.Rows.Add(NewDR);
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["ManagerialEntriesIndex"] = -1;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_AccountsID"] = OA_PayableExciseAccountsID;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CostCentreID"] = this.OA_CostCentreID;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Credit amount"] = ExciseAmountSUM;

                if (_IsRateFixed == true)
                {
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Is rate fixed"] = true;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Rate"] = _Rate;
                }

            }


            //Naslednja je temeljnica za brezplačno dobavo:
            if (FreeSupplyAmountSUM > 0.0)
            {
                // The free-supply gross amount is credited back to the buyer's account, reducing
                // what the buyer owes. It is marked as the main entry of this pair.
                NewDR = BOTransaction.EntriesListView.NewRow();
                BOTransaction.EntriesListView.Rows.Add(NewDR);
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["ManagerialEntriesIndex"] = -1;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_AccountsID"] = _a_parent_id;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CostCentreID"] = this.OA_CostCentreID;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CurrenciesID"] = _OA_CurrenciesID;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Credit amount"] = FreeSupplyAmountSUM;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Main entry"] = true;

                if (_IsRateFixed == true)
                {
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Is rate fixed"] = true;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Rate"] = _Rate;
                }

                // The matching debit to the free-supply expense account keeps the pair balanced.
                // Example: a free item of 50 credits the buyer 50 and debits the expense account
                // 50.
                NewDR = BOTransaction.EntriesListView.NewRow();
                BOTransaction.EntriesListView.Rows.Add(NewDR);
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["ManagerialEntriesIndex"] = -1;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_AccountsID"] = _OA_ExpenseAccountForFreeSupplyID;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CostCentreID"] = this.OA_CostCentreID;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Debit amount"] = FreeSupplyAmountSUM;

                if (_IsRateFixed == true)
                {
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Is rate fixed"] = true;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Rate"] = _Rate;
                }
            }


            //Naslednje so temeljnice porabe zalog:
            //Prva temeljnica, strošek porabe:
            DataRow[] Rows = ItemsView.Select("[Item type]=0");
            // Inventory items (Item type 0) get one expense row in the register currency. That row
            // is the main entry and has no amount set here, followed by one quantity-only credit
            // row per item.
            if (Rows.Length > 0)
            {
                NewDR = BOTransaction.EntriesListView.NewRow();
                BOTransaction.EntriesListView.Rows.Add(NewDR);
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["ManagerialEntriesIndex"] = -1;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_AccountsID"] = this.OA_ExpenseForWriteOffAccountsID;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CostCentreID"] = this.OA_CostCentreID;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CurrenciesID"] = ActiveDatabase.RegisterCurrenciesID;
                BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Main entry"] = true;

                //Naslednje so postavke porabe po artiklu:
                for (int i = 0; i < Rows.Length; i++)
                {
                    // Each item row credits the item's sub-account, resolved under the item's
                    // OA_AccountsID, by the sold quantity in its stock unit.
                    NewDR = BOTransaction.EntriesListView.NewRow();
                    BOTransaction.EntriesListView.Rows.Add(NewDR);
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["ManagerialEntriesIndex"] = _write_off_amount_index;
                    _write_off_amount_index++;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_AccountsID"] = MyAccount.GetAccountByParent(MyDORVOTRO_Tools.GetIntValue(Rows[i]["OA_AccountsID"].ToString()), AccountCategoryENUM.Item, MyDORVOTRO_Tools.GetIntValue(Rows[i]["OA_ItemsID"].ToString()), ActiveDatabase, true, false);
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CostCentreID"] = this.OA_CostCentreID;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_StockUnitsID"] = MyDORVOTRO_Tools.GetDoubleValue(Rows[i]["OA_StockUnitsID"].ToString(), 8);
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Credit quantity"] = MyDORVOTRO_Tools.GetDoubleValue(Rows[i]["Quantity"].ToString(), 8);
                    // For items with a double registration unit, the register-unit quantity is
                    // posted as credit stock. CheckInputsForTransaction rejects such rows when
                    // that quantity is zero while Quantity is not.
                    if (MyDORVOTRO_Tools.GetBooleanValue(Rows[i]["Has a double registration unit"].ToString()))
                        BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Credit stock"] = MyDORVOTRO_Tools.GetDoubleValue(Rows[i]["Quantity in register unit"].ToString(), 8);
                }

            }

            //Naslednje so temeljnice za odpis prodanih osnovnih sredstev:
            Rows = ItemsView.Select("[Item type]=1");
            // Fixed assets (Item type 1) are written off one by one. Each asset's book value is
            // credited, its accumulated wear is debited, and the difference is debited to the
            // fixed-asset write-off expense account.
            if (Rows.Length > 0)
            {

                Parameters _p = new Parameters();
                // MyDPCCstruct sets the balance query to the document date and cost centre. The
                // currency and cost unit come from the register parameters, so _p.Get must run
                // before they are read.
                MyDPCCstruct.Date = this._DocumentDate;
                MyDPCCstruct.CostCentreIDs = this.OA_CostCentreID.ToString();
                _p.Get(ActiveDatabase);
                MyDPCCstruct.CurrenciesIDs = _p.RegisterCurrenciesID.ToString();
                MyDPCCstruct.CostUnitIDs = _p.RegisterCostUnitID.ToString();
                int _fa_wear_account_id;
                double _debit_amount = 0.0;
                double _credit_amount = 0.0;
                double _debit_amount2 = 0.0;
                double _credit_amount2 = 0.0;
                double _write_off_quant;
                int _stock_unit_id;

                for (int i = 0; i < Rows.Length; i++)
                {
                    // All amounts are reset for each asset, so an asset without a wear account, or
                    // without a wear balance, writes off its full book value to expense.
                    _fa_wear_account_id = 0;
                    _debit_amount = 0.0;
                    _credit_amount = 0.0;
                    _debit_amount2 = 0.0;
                    _credit_amount2 = 0.0;
                    NewDR = BOTransaction.EntriesListView.NewRow();
                    BOTransaction.EntriesListView.Rows.Add(NewDR);
                    // The asset's sub-account under the item's parent account; this overwrites the
                    // buyer account held in _a_parent_id.
                    _a_parent_id = MyAccount.GetAccountByParent(MyDORVOTRO_Tools.GetIntValue(Rows[i]["OA_AccountsID"].ToString()), AccountCategoryENUM.Item, MyDORVOTRO_Tools.GetIntValue(Rows[i]["OA_ItemsID"].ToString()), ActiveDatabase, true, false);
                    _write_off_quant = MyDORVOTRO_Tools.GetDoubleValue(Rows[i]["Quantity"].ToString(), 8);
                    _stock_unit_id = MyDORVOTRO_Tools.GetIntValue(Rows[i]["OA_StockUnitsID"].ToString());
                    // The balance query refills the shared AccountDatatable, filtered to this one
                    // account. A failed query makes the whole method return false.
                    if (!MyAccountBalances.ListFillData(ActiveDatabase, ref AccountDatatable, MyDPCCstruct, 0, this._ID, 0, "[OA_AccountsID]=" + _a_parent_id.ToString(), "", false, false, false)) return false;
                    if (AccountDatatable.Rows.Count > 0)
                    {
                        // Only the first result row is read. Its debit equivalents are the asset's
                        // book value in both equivalent columns.
                        _debit_amount = MyDORVOTRO_Tools.GetDoubleValue(AccountDatatable.Rows[0]["Debit equivalent"].ToString(), 8);
                        _debit_amount2 = MyDORVOTRO_Tools.GetDoubleValue(AccountDatatable.Rows[0]["Debit equivalent2"].ToString(), 8);
                    }
                                        
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["ManagerialEntriesIndex"] = _write_off_amount_index;
                    _write_off_amount_index++;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_AccountsID"] = _a_parent_id;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Main entry"] = true;
                    // The asset's debit balance is posted as a credit, which empties the asset
                    // account. These rows are always marked rate-fixed, whatever _IsRateFixed
                    // says.
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Credit amount"] = _debit_amount;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Credit equivalent2"] = _debit_amount2;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Is rate fixed"] = true;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Credit quantity"] = _write_off_quant;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_StockUnitsID"] = _stock_unit_id;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CostCentreID"] = this.OA_CostCentreID;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CurrenciesID"] = ActiveDatabase.RegisterCurrenciesID;

                    // Reads the item's TotalWearOA_AccountsID from OA_Items, passing both
                    // connections and transactions of ActiveDatabase. A value of 0 means no wear
                    // account, and the wear step is skipped.
                    _fa_wear_account_id = MyDORVOTRO_Tools.GetIntValue(MyDORVOTRO_Tools.GetValue("TotalWearOA_AccountsID", "OA_Items", "OA_ItemsID=" + Rows[i]["OA_ItemsID"].ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.ConnectionTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans));
                    if (_fa_wear_account_id > 0)
                    {
                        _a_parent_id = MyAccount.GetAccountByParent(_fa_wear_account_id, AccountCategoryENUM.Item, MyDORVOTRO_Tools.GetIntValue(Rows[i]["OA_ItemsID"].ToString()), ActiveDatabase, true, false);
                        // Same balance query as for the asset, now for the wear sub-account,
                        // reading its credit balance as accumulated wear.
                        if (!MyAccountBalances.ListFillData(ActiveDatabase, ref AccountDatatable, MyDPCCstruct, 0, this._ID, 0, "[OA_AccountsID]=" + _a_parent_id.ToString(), "", false, false, false)) return false;
                        if (AccountDatatable.Rows.Count > 0)
                        {
                            _credit_amount = MyDORVOTRO_Tools.GetDoubleValue(AccountDatatable.Rows[0]["Credit equivalent"].ToString(), 8);
                            _credit_amount2 = MyDORVOTRO_Tools.GetDoubleValue(AccountDatatable.Rows[0]["Credit equivalent2"].ToString(), 8);
                        }

                        // A wear row is added only when there is accumulated wear, and it debits
                        // that amount to clear the wear account.
                        if (_credit_amount != 0 || _credit_amount2 != 0)
                        {
                            NewDR = BOTransaction.EntriesListView.NewRow();
                            BOTransaction.EntriesListView.Rows.Add(NewDR);
                            BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["ManagerialEntriesIndex"] = -1;
                            BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_AccountsID"] = _a_parent_id;
                            BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CostCentreID"] = this.OA_CostCentreID;
                            BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Debit amount"] = _credit_amount;
                            BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Debit equivalent2"] = _credit_amount2;
                            BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Is rate fixed"] = true;
                        }
                    }

                    NewDR = BOTransaction.EntriesListView.NewRow();
                    BOTransaction.EntriesListView.Rows.Add(NewDR);
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["ManagerialEntriesIndex"] = -1;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_AccountsID"] = _OA_ExpenseAccountForFixedAssetWriteOffID;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["OA_CostCentreID"] = this.OA_CostCentreID;
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Main entry"] = false;
                    // Expense equals book value minus wear, rounded to 8 places. Example: book
                    // value 1000 and wear 600 give credit asset 1000, debit wear 600 and debit
                    // expense 400.
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Debit amount"] = Math.Round(_debit_amount - _credit_amount, 8);
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Debit equivalent2"] = Math.Round(_debit_amount2 - _credit_amount2, 8);
                    BOTransaction.EntriesListView.Rows[BOTransaction.EntriesListView.Rows.Count - 1]["Is rate fixed"] = true;
                }
            }

            // Runs once after every row is in place, so it sees the complete entry list.
            BOTransaction.CorrectDisbalanceAndCheckProperties(true);
            return true;
        }

        /// <summary>
        /// Checks that ItemsView and the configured account IDs allow entries to be built, and
        /// records each problem through ActiveDatabase.ErrorAdd. Item errors stop the check before
        /// the account settings are examined; account errors are all reported together.
        /// </summary>
        private bool CheckInputsForTransaction()
        {
            bool _errors_found = false;

            // Flags set while scanning items decide which optional accounts must be configured.
            // _eru_set limits the missing-item error to one report.
            bool _eru_set = false;
            bool _pvatat_set = false;
            bool _pexcat_set = false;
            bool _wiii_set = false;
            bool _wiif_set = false;
            double _sum_check = 0.0;

            // Item errors are collected over all rows before returning.
            foreach (DataRow _dr in ItemsView.Rows)
            {
                // Rows of Item type 2 may have no OA_ItemsID; any other row without one fails the
                // check, with a single error for the first such row.
                if (MyDORVOTRO_Tools.GetIntValue(_dr["OA_ItemsID"].ToString()) == 0 && MyDORVOTRO_Tools.GetIntValue(_dr["Item type"].ToString()) != 2)
                {
                    if (!_eru_set)
                    {
                        _eru_set = true;
                        ActiveDatabase.ErrorAdd(51156, "", TransactionsID_AndManagerialEntryIndexMessage(_dr, ""), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                        _errors_found = true;
                    }
                }
                else
                {
                    // Inventory items need a parent account to resolve their item sub-account
                    // during write-off, and their presence requires an expense account for item
                    // write-off.
                    if (MyDORVOTRO_Tools.GetIntValue(_dr["Item type"].ToString()) == 0)
                    {
                        if (MyDORVOTRO_Tools.GetIntValue(_dr["OA_AccountsID"].ToString()) == 0)
                        {
                            ActiveDatabase.ErrorAdd(51194, "", "<T>Item</T> [" + _dr["Code"].ToString() + "] " + _dr["Item"].ToString() + "\n" + TransactionsID_AndManagerialEntryIndexMessage(_dr, "<T>Set register parent account to item and choose item again in managerial entry.</T>"), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                            _errors_found = true;
                        }
                        _wiii_set = true;
                    }
                    // Fixed assets need a parent account too. They set both write-off flags, so
                    // both the item write-off and the fixed-asset write-off expense accounts
                    // become required.
                    if (MyDORVOTRO_Tools.GetIntValue(_dr["Item type"].ToString()) == 1)
                    {
                        if (MyDORVOTRO_Tools.GetIntValue(_dr["OA_AccountsID"].ToString()) == 0)
                        {
                            ActiveDatabase.ErrorAdd(51194, "", "<T>Fixed asset</T> [" + _dr["Code"].ToString() + "] " + _dr["Item"].ToString() + "\n" + TransactionsID_AndManagerialEntryIndexMessage(_dr, "<T>Set balance cost parent account to fixed asset and choose item again in managerial entry.</T>"), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                            _errors_found = true;
                        }
                        _wiii_set = true;
                        _wiif_set = true;
                    }
                    // Any positive VAT or excise on an item makes the matching payable account
                    // required, mirroring the positive-total tests in CreateTransactionEntries.
                    if (MyDORVOTRO_Tools.GetDoubleValue(_dr["VAT"].ToString(), 8) > 0)
                        _pvatat_set = true;
                    if (MyDORVOTRO_Tools.GetDoubleValue(_dr["Excise"].ToString(), 8) > 0)
                        _pexcat_set = true;
                    _sum_check += MyDORVOTRO_Tools.GetDoubleValue(_dr["Amount"].ToString(), 8);

                }

                // Runs for every row, including ones rejected above: a double-unit item with a
                // non-zero quantity must also have a non-zero register-unit quantity.
                if (MyDORVOTRO_Tools.GetBooleanValue(_dr["Has a double registration unit"].ToString()) && MyDORVOTRO_Tools.GetDoubleValue(_dr["Quantity"].ToString(), 8) != 0.0)
                {
                    if (MyDORVOTRO_Tools.GetDoubleValue(_dr["Quantity in register unit"].ToString(), 8) == 0.0)
                    {
                        ActiveDatabase.ErrorAdd(51246, "", "<T>Item has a double registration unit.</T>\n<T>Item</T> [" + _dr["Code"].ToString() + "]" + _dr["Item"].ToString() + TransactionsID_AndEntryIndexMessage(_dr), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                        _errors_found = true;
                    }
                }

            }

            // The account checks are reached only when all item rows pass.
            if (_errors_found) return false;


            // Buyer and all income and free-supply accounts are always required, because
            // CreateTransactionEntries may post to any of them. Each failure adds an error without
            // stopping, so every missing setting is reported in one pass.
            if (this._BuyerID < 1)
            {
                ActiveDatabase.ErrorAdd(51155, "", TransactionsIDMessage("<T>Buyer</T>\n BuyerID=0."), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                _errors_found = true;
            }

            if (_OA_ParentForBuyerAccountsID < 1)
            {
                ActiveDatabase.ErrorAdd(51155, "", TransactionsIDMessage("<T>Parent account for buyer</T>\n _OA_ParentForBuyerAccountsID=0."), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                _errors_found = true;
            }

            if (_OA_IncomesAccountForSupplyID < 1)
            {
                ActiveDatabase.ErrorAdd(51155, "", TransactionsIDMessage("<T>Incomes account for supply</T>\n _OA_IncomesAccountForSupplyID =0."), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                _errors_found = true;
            }

            if (_OA_IncomesAccountForZeroVATID < 1)
            {
                ActiveDatabase.ErrorAdd(51155, "", TransactionsIDMessage("<T>Incomes account for zero VAT supply</T>\n _OA_IncomesAccountForZeroVATID =0."), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                _errors_found = true;
            }

            if (_OA_IncomesAccountForUntaxedID < 1)
            {
                ActiveDatabase.ErrorAdd(51155, "", TransactionsIDMessage("<T>Incomes account for untaxed supply</T>\n _OA_IncomesAccountForUntaxedID =0."), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                _errors_found = true;
            }

            if (_OA_ExpenseAccountForFreeSupplyID < 1)
            {
                ActiveDatabase.ErrorAdd(51155, "", TransactionsIDMessage("<T>Incomes account for free supply</T>\n _OA_ExpenseAccountForFreeSupplyID =0."), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                _errors_found = true;
            }

            // The conditional checks apply only when the item scan found rows that use these
            // accounts.
            if (_wiii_set && OA_ExpenseForWriteOffAccountsID < 1)
            {
                ActiveDatabase.ErrorAdd(51155, "", TransactionsIDMessage("<T>Expense account for item write off</T>\n OA_ExpenseForWriteOffAccountsID=0."), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                _errors_found = true;
            }

            if (_wiif_set && _OA_ExpenseAccountForFixedAssetWriteOffID < 1)
            {
                ActiveDatabase.ErrorAdd(51155, "", TransactionsIDMessage("<T>Expense account for fixed asster write off</T>\n OA_ExpenseAccountForFixedAssetWriteOffID=0."), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                _errors_found = true;
            }

            if (_pvatat_set && OA_PayableVATAccountsID < 1)
            {
                ActiveDatabase.ErrorAdd(51155, "", TransactionsIDMessage("<T>Payable VAT account</T>\n VATSpecifiedFlag=0."), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                _errors_found = true;
            }

            if (_pexcat_set && OA_PayableExciseAccountsID < 1)
            {
                ActiveDatabase.ErrorAdd(51155, "", TransactionsIDMessage("<T>Payable excise account</T>\n OA_PayableExciseAccountsID=0."), "", ErrorTypeENUM.ErrorType_Error, Path.GetFileName(Assembly.GetExecutingAssembly().Location), GetType().Name, "CheckInputsForTransaction", "DORVOTRO_Accounting", 0);
                _errors_found = true;
            }


            if (_errors_found) return false;
            return true;
        }

        /// <summary>
        /// Builds the error-text suffix. Example: prefix "X" and _ID 5 give "X\nOA_TransactionsID
        /// [5] ", an empty prefix with _ID 0 gives an empty string, and an empty prefix with a
        /// non-zero _ID gives only the ID part.
        /// </summary>
        private string TransactionsIDMessage(string PrefixString = "")
        {
            return (PrefixString == "" ? "" : PrefixString + "\n") + (_ID == 0 ? "" : "OA_TransactionsID [" + _ID.ToString() + "] ");
        }
        #endregion
    }
}

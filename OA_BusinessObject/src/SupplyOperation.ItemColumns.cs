/*
 * Fills and checks the item columns of a supply document's item rows, and copies those rows into a
 * separate items table. Setting an item by id or by code loads the item's code, name, units,
 * account, VAT type, excise rate and sale prices into the DataRow. For stock items it also loads
 * the current stock balance. Setting a unit by name or id checks that the unit belongs to the
 * item, then rescales the sale price and excise rate to that unit. PriceCorrector gives the
 * currency factor that every price passes through, using either the document's fixed _Rate or
 * dated rates. Errors are reported through ActiveDatabase.ErrorAdd, with a row locator built by
 * TransactionsID_AndEntryIndexMessage.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlServerCe;
using GalmeBex;
using System.IO;

namespace OA_BusinessObject
{
    public partial class SupplyOperation
    {
        /// <summary>
        /// Seting Item id for specific row triggers changes which rely on item id.
        /// </summary>
        /// <param name="NewValue">New Item id.</param>
        /// <param name="CurrentRow">The row for wich the change is being set on.</param>
        /// <returns></returns>
        bool SetOA_ItemsID(string NewValue, DataRow CurrentRow)
        {
            //Leave myself out of changes trigger chain
            ResetingFlag = true;

            #region If it's being cleared then clear all relative information also

            // Both "0" and "" mean the item is being cleared; any other value must parse as an
            // integer at the int.Parse call below.
            if (NewValue == "0" || NewValue == "")
            {
                // Every item-derived column is reset, including the sale-price and double-unit
                // columns, so nothing from the previous item stays on the row; this returns true
                // without touching the database.
                CurrentRow["OA_ItemsID"] = 0;
                CurrentRow["Code"] = "";
                CurrentRow["Item"] = "";
                CurrentRow["Price"] = 0;
                CurrentRow["OA_StockUnitsID"] = 0;
                CurrentRow["Unit"] = "";
                CurrentRow["OA_AccountsID"] = 0;
                CurrentRow["Item type"] = 0;
                CurrentRow["Register parent account"] = "";
                CurrentRow["Item VAT type"] = 0;
                CurrentRow["ExciseRate"] = 0;

                CurrentRow["Item sale price"] = 0;
                CurrentRow["ItemSalePriceOA_CurrenciesID"] = 0;
                CurrentRow["Item sale price currency"] = "";
                CurrentRow["ItemSalePriceOA_StockUnitsID"] = 0;
                CurrentRow["Item sale price unit"] = "";
                CurrentRow["Item sale price in sale currency and unit"] = 0;

                // The double-unit columns are reset to DBNull rather than 0, the same as in the
                // non-double branch further down.
                CurrentRow["Has a double registration unit"] = DBNull.Value;
                CurrentRow["Register unit"] = "";
                CurrentRow["OA_StockUnitsIDRegisterUnit"] = DBNull.Value;
                CurrentRow["Quantity in register unit"] = DBNull.Value;

                return true;
            }
            #endregion
            
            #region Fill in relative information
            Item MyItem = new Item();
            MyItem.SaleUnitIfIsNullGetUnit = true;
            if (MyItem.GetByID(int.Parse(NewValue), ActiveDatabase))
            {
                CurrentRow["OA_ItemsID"] = MyItem.ID;
                CurrentRow["Code"] = MyItem.Code;
                CurrentRow["Item"] = MyItem.Name;

                // The base price is the item's sale price times the factor from the item currency
                // to the document currency _OA_CurrenciesID, where item currency 0 means the
                // register currency. For example, SalePrice 10 with both currencies equal to the
                // register currency gives a factor of 1 and a Price of 10.
                CurrentRow["Price"] = MyItem.SalePrice * PriceCorrector(MyItem.OA_CurrenciesID == 0 ? ActiveDatabase.RegisterCurrenciesID : MyItem.OA_CurrenciesID, _OA_CurrenciesID);


                CurrentRow["Item sale price"] = MyItem.SalePrice;
                // The resolved currency is stored rather than the raw 0, so this column always
                // names a real currency when the item is found.
                CurrentRow["ItemSalePriceOA_CurrenciesID"] = MyItem.OA_CurrenciesID == 0 ? ActiveDatabase.RegisterCurrenciesID : MyItem.OA_CurrenciesID;
                CurrentRow["Item sale price currency"] = MyItem.Currencies;
                // When the item has no sale unit set (0), its stock unit is used instead.
                CurrentRow["ItemSalePriceOA_StockUnitsID"] = MyItem.OA_StockUnitsID_SaleUnit == 0 ? MyItem.OA_StockUnitsID : MyItem.OA_StockUnitsID_SaleUnit;
                CurrentRow["Item sale price unit"] = MyItem.SaleUnit;
                // This copy is taken before a price-type price may replace Price below, so it
                // keeps the converted base item price.
                CurrentRow["Item sale price in sale currency and unit"] = CurrentRow["Price"];

                // An item with a double registration unit is entered in its sale unit, while its
                // register unit is kept in separate columns. Other items have those columns reset.
                if (MyItem.HasDoubleRegisterUnit == true)
                {
                    CurrentRow["Unit"] = MyItem.SaleUnit;
                    CurrentRow["OA_StockUnitsID"] = MyItem.OA_StockUnitsID_SaleUnit;

                    CurrentRow["Has a double registration unit"] = MyItem.HasDoubleRegisterUnit;
                    CurrentRow["Register unit"] = MyItem.Unit;
                    CurrentRow["OA_StockUnitsIDRegisterUnit"] = MyItem.OA_StockUnitsID;
                }
                else
                {
                    CurrentRow["Has a double registration unit"] = DBNull.Value;
                    CurrentRow["Register unit"] = "";
                    CurrentRow["OA_StockUnitsIDRegisterUnit"] = DBNull.Value;
                    CurrentRow["Quantity in register unit"] = DBNull.Value;
                }

                double SpecialSalePrice = 0;
                int SpecialSalePriceOA_CurrenciesID = 0;
                // When the item has a price for the document's sale price type, that price
                // replaces Price. Its currency is resolved in order: the special price currency,
                // then the item currency, then the register currency.
                if (MyItem.GetSalePriceBySalePriceTypes(ref SpecialSalePrice, ref SpecialSalePriceOA_CurrenciesID, _OA_SalePriceTypesID))
                {
                    CurrentRow["Price"] = SpecialSalePrice * PriceCorrector(SpecialSalePriceOA_CurrenciesID == 0 ? MyItem.OA_CurrenciesID == 0 ? ActiveDatabase.RegisterCurrenciesID : MyItem.OA_CurrenciesID : SpecialSalePriceOA_CurrenciesID, _OA_CurrenciesID);
                }


                // Way To Check VAT Type for Supply and Receive are different
                CurrentRow["Item VAT type"] = MyItem.VATType;


                // ExciseRate is the item's excise rate divided by the stock register rate of its
                // excise unit, then divided by _Rate. For example, 2 / 0.5 / 4 = 1. When _Rate is
                // 0 the column keeps its previous value.
                if (this._Rate != 0)
                {
                    CurrentRow["ExciseRate"] = (((double)MyItem.ExciseRate) / (MyItem.StockRegisterRate(MyItem.OA_StockUnitsID_ExciseUnit)) / this._Rate);
                }

                // For every found item the unit columns end up as the sale unit, so the
                // double-unit branch above differs only in its register-unit columns.
                CurrentRow["OA_StockUnitsID"] = MyItem.OA_StockUnitsID_SaleUnit;
                CurrentRow["Unit"] = MyItem.SaleUnit;
                CurrentRow["OA_AccountsID"] = MyItem.OA_AccountsID;
                CurrentRow["Item type"] = MyItem.ItemType;
                CurrentRow["Register parent account"] = MyItem.RegisterParentAccount;

            }
            else
            {
                // When the lookup fails, only the identity and sale-price columns are cleared.
                // Price, unit, account, type and VAT columns keep their earlier values, and false
                // is returned.
                CurrentRow["OA_ItemsID"] = 0;
                CurrentRow["Code"] = "";
                CurrentRow["Item"] = "";

                CurrentRow["Item sale price"] = 0;
                CurrentRow["ItemSalePriceOA_CurrenciesID"] = 0;
                CurrentRow["Item sale price currency"] = "";
                CurrentRow["ItemSalePriceOA_StockUnitsID"] = 0;
                CurrentRow["Item sale price unit"] = "";
                CurrentRow["Item sale price in sale currency and unit"] = 0;

                return false;
            }
            #endregion

            #region Fill Current Stock Quantity

            // The stock balance is loaded only for item type "1" with a positive account; for any
            // other item, Quantity is left as it is.
            if (CurrentRow["Item type"].ToString() == "1" && MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_AccountsID"].ToString())>0)
            {
                Parameters Parameters = new Parameters();

                // MyDPCCstruct and AccountDatatable are shared state of the class, so their
                // filters and contents are overwritten on each call.
                MyDPCCstruct.Date = _DocumentDate;
                
                // Current Stock is calculated in registration currency by central cost unit for specified cost center
                MyDPCCstruct.CostCentreIDs = this.OA_CostCentreID.ToString();
                // The parameters are read from the database on each call, so the balance is taken
                // in the register currency and register cost unit as they are set at that moment.
                Parameters.Get(ActiveDatabase);
                MyDPCCstruct.CurrenciesIDs = Parameters.RegisterCurrenciesID.ToString();
                MyDPCCstruct.CostUnitIDs = Parameters.RegisterCostUnitID.ToString();

                // Finds the account under the row's parent account that is linked to this item,
                // and uses it as the balance filter.
                int LinkingAccountsID = MyAccount.GetAccountByParent(MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_AccountsID"].ToString()), AccountCategoryENUM.Item, MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString()), ActiveDatabase, true, false);

                // When the balance query fails, the method returns false even though the item
                // columns above are already filled.
                if (!MyAccountBalances.ListFillData(ActiveDatabase, ref AccountDatatable, MyDPCCstruct, 0, this._ID, 0, "[OA_AccountsID]=" + LinkingAccountsID.ToString(), "", false, false, false))
                {
                    return false;
                }

                // When no balance row exists, Quantity keeps its current value and is not set to
                // zero.
                if (AccountDatatable.Rows.Count > 0)
                {
                    CurrentRow["Quantity"] = AccountDatatable.Rows[0]["Stock balance"];
                }
            }
            #endregion

            return true;
        }

        /// <summary>
        /// Get conversion rate from first currency to the second
        /// </summary>
        /// <param name="FromCurrencyID">The currnecy to convert from</param>
        /// <param name="ToCurrencyID">The currnecy to convert to</param>
        /// <returns></returns>
        double PriceCorrector(int FromCurrencyID, int ToCurrencyID)
        {
            // Returns the factor that turns an amount in FromCurrencyID into ToCurrencyID; a
            // currency of 0 stands for the register currency. In the branches that divide, a zero
            // rate leaves the factor at 0, so the converted price becomes 0.
            double Rate = 0;
            int RegisterCurrenciesID = 0;

            // Is set after Load
            RegisterCurrenciesID = ActiveDatabase.RegisterCurrenciesID;

            if (ToCurrencyID == 0)
            {
                ToCurrencyID = RegisterCurrenciesID;
            }

            if (FromCurrencyID == 0)
            {
                FromCurrencyID = RegisterCurrenciesID;
            }

            // There are four cases: same currency, from register currency, to register currency,
            // and between two other currencies.
            if (FromCurrencyID == ToCurrencyID)
            {
                // If currencies are the same, then exchange rate is 1:1
                Rate = 1;
            }
            else if (FromCurrencyID == RegisterCurrenciesID)
            {
                // If from registration currency that we change to any, means we convert it by purchase rate

                if (_IsRateFixed == true)
                {
                    // If <Rate is fixed> is marked we are using fixed rate for current transaction
                    // so we are converting from registration currency to our selected currency
                    if (_Rate != 0)
                    {
                        // With a fixed rate, the register amount is divided by _Rate. For example,
                        // _Rate 2.5 gives a factor of 0.4, so 100 in the register currency becomes
                        // 40.
                        Rate = 1 / _Rate;
                    }
                    else
                    {
                        Rate = 1;
                    }
                }
                else
                {
                    // The purchase exchange rate defined on the selected date
                    double MyRate = MyCurrency.GetRate(ToCurrencyID, DocumentDate, ActiveDatabase);
                    // NumberOfUnits is read right after GetRate, so it comes from whatever state
                    // that call left on MyCurrency. For example, rate 25 for 100 units gives 1/25
                    // * 100 = 4.
                    if (MyRate != 0)
                    {
                        Rate = 1 / MyRate;
                    }

                    if (MyCurrency.NumberOfUnits != 0)
                    {
                        Rate = Rate * MyCurrency.NumberOfUnits;
                    }
                }
            }
            else if (ToCurrencyID == RegisterCurrenciesID)
            {
                // If we are converting to registration currency we are using the sale (buy) exchange rate
                // since this how bank will convert the currency if someone wants to get some by paying registration currency
                Rate = MyCurrency.GetRate(FromCurrencyID, DocumentDate, ActiveDatabase);

                // Here the rate is per NumberOfUnits of the source currency. For example, rate 25
                // for 100 units gives a factor of 0.25 to the register currency.
                if (MyCurrency.NumberOfUnits != 0)
                {
                    Rate = Rate / MyCurrency.NumberOfUnits;
                }
            }
            else
            {
                // If we are converting currency to other currency which is not registration currency means
                // we use the exchange rate by which bank gets currency from one and sales by second

                // If <Rate is fixed> is marked means we use fixed exchange rate which usually bank announcs for multiple currency pairs
                if (_IsRateFixed == true)
                {

                    // The fixed cross rate divides the source currency's dated rate by _Rate. When
                    // _Rate is 0 the factor stays 0.
                    if (_Rate != 0)
                    {
                        Rate = MyCurrency.GetRate(FromCurrencyID, DocumentDate, ActiveDatabase) / _Rate;
                    }

                    if (MyCurrency.NumberOfUnits != 0)
                    {
                        Rate = Rate / MyCurrency.NumberOfUnits;
                    }
                }
                else
                {
                    // Without a fixed rate, the cross factor is the source rate divided by the
                    // target rate. NumberOfUnits is applied only once, and it comes from the last
                    // GetRate call made.
                    double MyRate = MyCurrency.GetRate(ToCurrencyID, DocumentDate, ActiveDatabase);
                    if (MyRate != 0)
                    {
                        Rate = MyCurrency.GetRate(FromCurrencyID, DocumentDate, ActiveDatabase) / MyRate;
                    }

                    if (MyCurrency.NumberOfUnits != 0)
                    {
                        Rate = Rate / MyCurrency.NumberOfUnits;
                    }

                }

            }

            return Rate;
        }

        /// <summary>
        /// Seting Item code for specific row triggers changes which rely on item code.
        /// </summary>
        /// <param name="NewValue">New Item code</param>
        /// <param name="CurrentRow">The row for wich the change is being set on.</param>
        /// <returns></returns>
        bool SetItem(string NewValue, DataRow CurrentRow)
        {
            //Leave myself out of changes trigger chain
            ResetingFlag = true;
            #region If it's being cleared then clear all relative information also

            // Only an empty string clears here; "0" is looked up as a code. Fewer columns are
            // reset than in SetOA_ItemsID: the sale-price, excise and double-unit columns are left
            // untouched.
            if (NewValue == "")
            {
                CurrentRow["OA_ItemsID"] = 0;
                CurrentRow["Code"] = "";
                CurrentRow["Item"] = "";
                CurrentRow["Price"] = 0;
                CurrentRow["OA_StockUnitsID"] = 0;
                CurrentRow["Unit"] = "";
                CurrentRow["OA_AccountsID"] = 0;
                CurrentRow["Item type"] = 0;
                CurrentRow["Register parent account"] = "";
                CurrentRow["Item VAT type"] = 0;

                return true;
            }
            #endregion

            #region Search by Item."Code"

            string OA_ItemsID = "";
            double Weight = 0;
            Item MyItem = new Item();
            // The first lookup returns both an id and a Weight for the code. An empty id means no
            // match, and the code then falls through to the plain Code lookup.
            OA_ItemsID = MyItem.GetIDAndWeightByCode(NewValue, ref Weight, ActiveDatabase);
            if (OA_ItemsID != "")
            {
                // ResetingFlag is lowered only for the Quantity write and raised again right
                // after, so that single write is not left out of the change chain. If
                // SetOA_ItemsID fails here, the second lookup below still runs.
                if (SetOA_ItemsID(OA_ItemsID, CurrentRow))
                {
                    ResetingFlag = false;
                    CurrentRow["Quantity"] = Weight;
                    ResetingFlag = true;

                    return false; //No need to notify observers since we are changing item id
                }
            }
            #endregion

            #region Search by 'Code'

            // The plain lookup on OA_Items.Code doubles single quotes so that the code stays one
            // N'' string literal.
            OA_ItemsID = MyDORVOTRO_Tools.GetValue("OA_ItemsID", "OA_Items", "Code =N'" + NewValue.Replace("'","''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            if (OA_ItemsID == "")
            {
                // Error 51111 is logged when neither lookup finds the code; the row is not
                // changed.
                ActiveDatabase.ErrorAdd(51111, "", "[" + NewValue + "] " + this.TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetItem", "DORVOTRO_Accounting");
                return false;
            }
            // This path returns SetOA_ItemsID's own result, unlike the weight path above, which
            // returns false after it succeeds.
            return (SetOA_ItemsID(OA_ItemsID, CurrentRow));
            #endregion
        }

        /// <summary>
        /// Seting Item measure unit for specific row triggers changes which rely on varian's measure unit. As well the rate which the measure unit has change from previous item.
        /// </summary>
        /// <param name="NewValue">New Varian's measure unit</param>
        /// <param name="CurrentRow">The row for wich the change is being set on.</param>
        /// <param name="PrevRate">Previous row of the rate which varian's measure unit was defined from.</param>
        /// <param name="NewRate">New row of the rate which varian's measure unit was defined from.</param>
        /// <returns></returns>
        private bool SetUnit(string NewValue, DataRow CurrentRow, ref double PrevRate, ref double NewRate)
        {
            // Both rates are set to 1 before any check, so callers get 1 on every early return.
            PrevRate = 1;
            NewRate = 1;

            //Leave myself out of changes trigger chain
            ResetingFlag = true;

            int OA_ItemsID = MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString());

            #region Item can't ve null

            // A unit can only be set after an item; error 51162 is logged otherwise.
            if (OA_ItemsID == 0)
            {
                ActiveDatabase.ErrorAdd(51162, "", "[" + NewValue + "] " + this.TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetUnit", "DORVOTRO_Accounting");
                return false;
            }


            #endregion

            #region Unit can't be null

            if (NewValue == "")
            {
                ActiveDatabase.ErrorAdd(51144, "", this.TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetUnit", "DORVOTRO_Accounting");
                return false;
            }

            #endregion

            #region Search by 'Unit'

            string OA_StockUnitsID = "";

            // The unit name is resolved to an OA_StockUnitsID, with quotes doubled in the same way
            // as the item code lookup.
            OA_StockUnitsID = MyDORVOTRO_Tools.GetValue("OA_StockUnitsID", "OA_StockUnits", "Unit =N'" + NewValue.Replace("'","''") + "'", ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);
            if (OA_StockUnitsID == "")
            {
                ActiveDatabase.ErrorAdd(51159, "", "[" + NewValue + "] " + this.TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetUnit", "DORVOTRO_Accounting");
                return false;
            }

            // OA_StockUnitsID is written only after RealSetStockUnit succeeds. For double-unit
            // items, RealSetStockUnit itself writes the sale unit and returns false.
            if (!RealSetStockUnit(OA_ItemsID, OA_StockUnitsID, CurrentRow, ref PrevRate, ref NewRate))
            {
                return false;
            }
            CurrentRow["OA_StockUnitsID"] = OA_StockUnitsID;
            #endregion

            return true;
        }

        /// <summary>
        /// Accepts current row item without further checks
        /// </summary>
        /// <param name="NewValue"></param>
        /// <param name="CurrentRow"></param>
        /// <param name="PrevRate"></param>
        /// <param name="NewRate"></param>
        /// <returns></returns>
        bool CheckOA_ItemsID(string NewValue, DataRow CurrentRow, ref double PrevRate, ref double NewRate)
        {
            // Ignores every argument and leaves PrevRate and NewRate as the caller passed them.
            return true;
        }

        /// <summary>
        /// Seting Item measure unit for specific row triggers changes which rely on varian's measure unit. As well the rate which the measure unit has change from previous item.
        /// </summary>
        /// <param name="NewValue">New Varian's measure unit ID</param>
        /// <param name="CurrentRow">The row for wich the change is being set on.</param>
        /// <param name="PrevRate">Previous row of the rate which varian's measure unit was defined from.</param>
        /// <param name="NewRate">New row of the rate which varian's measure unit was defined from.</param>
        /// <returns></returns>
        bool SetOA_StockUnitsID(string NewValue, DataRow CurrentRow, ref double PrevRate, ref double NewRate)
        {
            // The rates are reset to 1 exactly as in SetUnit, and the same two checks follow.
            PrevRate = 1;
            NewRate = 1;

            //Leave myself out of changes trigger chain
            ResetingFlag = true;

            int OA_ItemsID = MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString());

            #region Item can't ve null

            if (OA_ItemsID == 0)
            {
                ActiveDatabase.ErrorAdd(51162, "", "[" + NewValue + "] <T>Item should be specified before specifying unit !</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetUnit", "DORVOTRO_Accounting");
                return false;
            }


            #endregion

            #region Unit can't be null

            if (NewValue == "")
            {
                ActiveDatabase.ErrorAdd(51144, "", this.TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetUnit", "DORVOTRO_Accounting");
                return false;
            }

            #endregion

            #region Search by 'ID'

            string OA_StockUnitsID = "";

            // This reads the Unit name for the given id; GetIntValue keeps the filter numeric.
            OA_StockUnitsID = MyDORVOTRO_Tools.GetValue("Unit", "OA_StockUnits", "OA_StockUnitsID =" + MyDORVOTRO_Tools.GetIntValue(NewValue).ToString(), ActiveDatabase.DBCeConnection, ActiveDatabase.DBConnection, ActiveDatabase.CommandTimeout, ActiveDatabase.oCeTrans, ActiveDatabase.oTrans);



            // Unlike SetUnit, this path writes Unit before RealSetStockUnit runs and does not
            // write OA_StockUnitsID itself, so Unit stays set even when the check below fails.
            CurrentRow["Unit"] = OA_StockUnitsID;

            return RealSetStockUnit(OA_ItemsID, NewValue, CurrentRow, ref PrevRate, ref NewRate);
            #endregion
        }

        /// <summary>
        /// Assigns unit properties to current row 
        /// </summary>
        /// <param name="OA_ItemsID">Item ID</param>
        /// <param name="NewValue">Stock Unit ID</param>
        /// <param name="CurrentRow">Datarow to assign to</param>
        /// <param name="PrevRate">Previous Measure Unit</param>
        /// <param name="NewRate">New Measure Unit</param>
        /// <returns></returns>
        bool RealSetStockUnit(int OA_ItemsID, string NewValue, DataRow CurrentRow, ref double PrevRate, ref double NewRate)
        {
            #region Fill in relative information
            // When the item is not found, the method returns false at the end without logging an
            // error.
            Item MyItem = new Item();
            MyItem.SaleUnitIfIsNullGetUnit = true;
            if (MyItem.GetByID(OA_ItemsID, ActiveDatabase))
            {
                // A double-unit item is forced back to its sale unit, and false is returned, so
                // its unit cannot be changed here.
                if (MyItem.HasDoubleRegisterUnit == true)
                {
                    CurrentRow["Unit"] = MyItem.SaleUnit;
                    CurrentRow["OA_StockUnitsID"] = MyItem.OA_StockUnitsID_SaleUnit;

                    return false;
                }

                DataRow[] TempDataRows;

                #region Check whether currency belongs to item
                //The currency that was entered in

                if (MyDORVOTRO_Tools.GetIntValue(NewValue) != MyItem.OA_StockUnitsID)
                {
                    // Any unit other than the item's base stock unit must appear in ItemUnitsView
                    // as RelatedOA_StockUnitsID; otherwise error 51161 is logged.
                    if (MyItem.ItemUnitsView.Rows.Count == 0)
                    {
                        ActiveDatabase.ErrorAdd(51161, "", "[" + NewValue + "] <T>Unit does not belong to item units !</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetUnit", "DORVOTRO_Accounting");
                        return false;
                    }

                    TempDataRows = MyItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + NewValue + "'");
                    if (TempDataRows.Length == 0)
                    {
                        ActiveDatabase.ErrorAdd(51161, "", "[" + NewValue + "] <T>Unit does not belong to item units !</T>" + TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "SetUnit", "DORVOTRO_Accounting");
                        return false;
                    }
                }
                #endregion


                // The price starts as the item's sale price in the document currency.
                // GetSalePriceBySalePriceTypes may replace both values, and its return value is
                // not checked.
                double SpecialSalePrice = MyItem.SalePrice;
                int SpecialSalePriceOA_CurrenciesID = this._OA_CurrenciesID;

                MyItem.GetSalePriceBySalePriceTypes(ref SpecialSalePrice, ref SpecialSalePriceOA_CurrenciesID, _OA_SalePriceTypesID);


                // Price is estimated in SalePriceOA_CurrenciesID and SalePriceOA_StockUnitsID
                if (MyItem.OA_StockUnitsID_SaleUnit != MyItem.OA_StockUnitsID)
                {
                    // The price is per sale unit. When the base unit is chosen, it is divided by
                    // the sale unit's Stock register rate. For example, 60 per box with a rate of
                    // 12 gives 5.
                    if (MyDORVOTRO_Tools.GetIntValue(NewValue) == MyItem.OA_StockUnitsID)
                    {
                        TempDataRows = MyItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + MyItem.OA_StockUnitsID_SaleUnit + "'");
                        if (TempDataRows.Length != 0)
                        {
                            SpecialSalePrice = SpecialSalePrice / MyDORVOTRO_Tools.GetDoubleValue(TempDataRows[0]["Stock register rate"].ToString(), 8);
                        }
                    }
                    else if (MyDORVOTRO_Tools.GetIntValue(NewValue) != MyItem.OA_StockUnitsID_SaleUnit)
                    {
                        // For a third unit, the price is first brought to the base unit and then
                        // scaled to the new unit. For example, 60 / 12 * 6 = 30 for a pack with a
                        // rate of 6.
                        TempDataRows = MyItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + MyItem.OA_StockUnitsID_SaleUnit + "'");
                        if (TempDataRows.Length != 0)
                        {
                            SpecialSalePrice = SpecialSalePrice / MyDORVOTRO_Tools.GetDoubleValue(TempDataRows[0]["Stock register rate"].ToString(), 8);
                        }

                        TempDataRows = MyItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + NewValue + "'");
                        if (TempDataRows.Length != 0)
                        {
                            SpecialSalePrice = SpecialSalePrice * MyDORVOTRO_Tools.GetDoubleValue(TempDataRows[0]["Stock register rate"].ToString(), 8);
                        }
                    }
                }
                else
                {
                    // When the sale unit is the base unit, only the new unit's rate is applied; a
                    // missing unit row leaves the price unchanged.
                    if (MyDORVOTRO_Tools.GetIntValue(NewValue) != MyItem.OA_StockUnitsID_SaleUnit)
                    {
                        TempDataRows = MyItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + NewValue + "'");
                        if (TempDataRows.Length != 0)
                        {
                            SpecialSalePrice = SpecialSalePrice * MyDORVOTRO_Tools.GetDoubleValue(TempDataRows[0]["Stock register rate"].ToString(), 8);
                        }
                    }
                }


                // The currency is resolved in the same order as in SetOA_ItemsID: special price
                // currency, then item currency, then register currency.
                CurrentRow["Price"] = SpecialSalePrice * PriceCorrector(SpecialSalePriceOA_CurrenciesID == 0 ? MyItem.OA_CurrenciesID == 0 ? ActiveDatabase.RegisterCurrenciesID : MyItem.OA_CurrenciesID : SpecialSalePriceOA_CurrenciesID, _OA_CurrenciesID);


                // ExciseRate is scaled from the excise unit to the chosen unit. For example, 2 /
                // 0.5 * 3 / 4 = 3. When _Rate is 0 the column keeps its previous value.
                if (this._Rate != 0)
                {
                    //Excise rate is calculated by register unit, then recalculated by specific unit and after it converted to register currency

                    //2015.03.16 - ExciseRate recalculation for OA_StockUnitsID_ExciseUnit
                    CurrentRow["ExciseRate"] = (((double)MyItem.ExciseRate) / (MyItem.StockRegisterRate(MyItem.OA_StockUnitsID_ExciseUnit)) * (MyItem.StockRegisterRate(MyDORVOTRO_Tools.GetIntValue(NewValue))) / this._Rate);
                }
                // Excise is always recomputed as Quantity times ExciseRate, rounded to 2 decimals.
                // For example, 10 * 1.234 = 12.34.
                CurrentRow["Excise"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["Quantity"].ToString(), 8) * MyDORVOTRO_Tools.GetDoubleValue(CurrentRow["ExciseRate"].ToString(), 8), 2);

                return true;

            }

            return false;
            #endregion
        }

        /// <summary>
        /// Makes an error message basing upon current row transaction id and current row index.
        /// </summary>
        private string TransactionsID_AndEntryIndexMessage(DataRow CurrentRow)
        {
            int CurrentRowIndex;
            // The entry number is 1-based. IndexOf gives -1 for a row not in the table, which
            // makes it 0.
            CurrentRowIndex = CurrentRow.Table.Rows.IndexOf(CurrentRow) + 1;
            // The transaction id and the managerial entry id are each included only when they are
            // non-zero; the entry number is always included.
            return "\n" + MyDORVOTRO_Tools.GetStringValue(this._ID == 0 ? "" : "OA_TransactionsID [" + _ID.ToString() + "] ") + " " + (MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ManagerialEntriesID"].ToString()) == 0 ? "" : "OA_ManagerialEntriesID [" + CurrentRow["OA_ManagerialEntriesID"].ToString() + "]") + " <T>Entry number</T> [" + CurrentRowIndex.ToString() + "]";
        }

        /// <summary>
        /// The transaction's id.
        /// </summary>
        public int ID
        {
            get
            {
                return _ID;
            }
        }

        /// <summary>
        /// Represents _DocumentalConfirm.
        /// </summary>
        public bool DocumentalConfirm
        {
            get
            {
                return _DocumentalConfirm;
            }
        }

        /// <summary>
        /// Fill DataTable on Elements passed as a parameter
        /// </summary>
        /// <Date>29.08.2014</Date>
        /// <Parameters>Passed DataTable</Parameters>
        /// <Returns></Returns>
        public void Fill_ItemsDataTable(string RelTableIdFieldName)
        {
            DataRow NewDataRow;

            #region New Code

            // The loop runs backwards because Delete on a newly added row removes it from the
            // collection, which shifts the rows after it. Rows with a zero key, or with no
            // matching key in ItemsView, are deleted.
            for (int i = ItemsDataTable.Rows.Count - 1; i >= 0; i--)
            {
                if (MyDORVOTRO_Tools.GetIntValue(ItemsDataTable.Rows[i][RelTableIdFieldName].ToString()) == 0)
                {
                    ItemsDataTable.Rows[i].Delete();
                }
                else if (MyDORVOTRO_Tools.FindInDataTable(ItemsView, RelTableIdFieldName, ItemsDataTable.Rows[i][RelTableIdFieldName].ToString(), 0, false) == -1)
                {
                    ItemsDataTable.Rows[i].Delete();
                }
                

            }

            #endregion


            bool NewDataRowFlag = false;

            //Load new values from viewlist which are not present in datatable
            for (int i = 0; i < ItemsView.Rows.Count; i++)
            {
                NewDataRowFlag = false;


                int TempItemsDataTableIndex = -1;
                // A view row whose key is 0 or less is always treated as new, so it adds another
                // row on each call.
                if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i][RelTableIdFieldName].ToString()) > 0)
                {
                    TempItemsDataTableIndex = MyDORVOTRO_Tools.FindInDataTable(ItemsDataTable, RelTableIdFieldName, ItemsView.Rows[i][RelTableIdFieldName].ToString(), 0, false);
                }
                if (TempItemsDataTableIndex == -1)
                {
                    NewDataRowFlag = true;
                }

                if (NewDataRowFlag == true)
                {
                    NewDataRow = ItemsDataTable.NewRow();
                }
                else
                {
                    NewDataRow = ItemsDataTable.Rows[TempItemsDataTableIndex];
                }

                // Existing rows are updated in place and new rows are filled the same way; the
                // view's display column names are mapped to the table's column names.
                NewDataRow["OA_TransactionsID"] = ItemsView.Rows[i]["OA_TransactionsID"];
                NewDataRow["OA_ItemsID"] = ItemsView.Rows[i]["OA_ItemsID"];

                // Zero ids are stored as DBNull, and the same is done for the account and
                // sale-price ids below.
                if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["OA_StockUnitsID"].ToString()) == 0)
                {
                    NewDataRow["OA_StockUnitsID"] = DBNull.Value;
                }
                else
                {
                    NewDataRow["OA_StockUnitsID"] = ItemsView.Rows[i]["OA_StockUnitsID"];
                }

                NewDataRow["Amount"] = ItemsView.Rows[i]["Amount"];
                NewDataRow["Price"] = ItemsView.Rows[i]["Price"];
                NewDataRow["Excise"] = ItemsView.Rows[i]["Excise"];
                NewDataRow["ExciseRate"] = ItemsView.Rows[i]["ExciseRate"];
                NewDataRow["Quantity"] = ItemsView.Rows[i]["Quantity"];

                NewDataRow["VAT"] = ItemsView.Rows[i]["VAT"];
                NewDataRow["VATRate"] = ItemsView.Rows[i]["VATRate"];
                NewDataRow["OA_EntriesID"] = ItemsView.Rows[i]["OA_EntriesID"];



                // Empty RS item strings are stored as DBNull rather than as "".
                if (ItemsView.Rows[i]["RS item code"].ToString() == "")
                {
                    NewDataRow["ItemCode"] = DBNull.Value;
                }
                else
                {
                    NewDataRow["ItemCode"] = ItemsView.Rows[i]["RS item code"];

                }

                if (ItemsView.Rows[i]["RS item name"].ToString() == "")
                {
                    NewDataRow["Item"] = DBNull.Value;
                }
                else
                {
                    NewDataRow["Item"] = ItemsView.Rows[i]["RS item name"];
                }

                if (ItemsView.Rows[i]["RS item unit"].ToString() == "")
                {
                    NewDataRow["Unit"] = DBNull.Value;
                }
                else
                {
                    NewDataRow["Unit"] = ItemsView.Rows[i]["RS item unit"];
                }


                if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["OA_AccountsID"].ToString()) == 0)
                {
                    NewDataRow["OA_AccountsID"] = DBNull.Value;
                }
                else
                {
                    NewDataRow["OA_AccountsID"] = ItemsView.Rows[i]["OA_AccountsID"];
                }

                NewDataRow["ItemType"] = MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["Item type"].ToString());
                NewDataRow["ItemVATType"] = MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["Item VAT type"].ToString());
                NewDataRow["RSItemVATType"] = MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["RS item VAT type"].ToString());

                // FreeSupply is stored only as true or DBNull; false is never written.
                if (!MyDORVOTRO_Tools.GetBooleanValue(ItemsView.Rows[i]["Free supply"].ToString()))
                {
                    NewDataRow["FreeSupply"] = DBNull.Value; //This is made specific for answering properly to queries about free and non free items
                }
                else
                {
                    NewDataRow["FreeSupply"] = MyDORVOTRO_Tools.GetBooleanValue(ItemsView.Rows[i]["Free supply"].ToString());
                }


                // A zero sale price is stored as DBNull, and the same applies to the price in sale
                // currency and unit below.
                if (MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["Item sale price"].ToString(), 8) == 0)
                {
                    NewDataRow["ItemSalePrice"] = DBNull.Value;
                }
                else
                {
                    NewDataRow["ItemSalePrice"] = MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["Item sale price"].ToString(), 8);
                }


                if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["ItemSalePriceOA_CurrenciesID"].ToString()) == 0)
                {
                    NewDataRow["ItemSalePriceOA_CurrenciesID"] = DBNull.Value;
                }
                else
                {
                    NewDataRow["ItemSalePriceOA_CurrenciesID"] = ItemsView.Rows[i]["ItemSalePriceOA_CurrenciesID"];
                }


                if (MyDORVOTRO_Tools.GetIntValue(ItemsView.Rows[i]["ItemSalePriceOA_StockUnitsID"].ToString()) == 0)
                {
                    NewDataRow["ItemSalePriceOA_StockUnitsID"] = DBNull.Value;
                }
                else
                {
                    NewDataRow["ItemSalePriceOA_StockUnitsID"] = ItemsView.Rows[i]["ItemSalePriceOA_StockUnitsID"];
                }


                if (MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["Item sale price in sale currency and unit"].ToString(), 8) == 0)
                {
                    NewDataRow["ItemSalePriceInSaleCurrencyAndUnit"] = DBNull.Value;
                }
                else
                {
                    NewDataRow["ItemSalePriceInSaleCurrencyAndUnit"] = MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["Item sale price in sale currency and unit"].ToString(), 8);
                }



                // QuantityInRegisterUnit is kept only for rows flagged with a double registration
                // unit; otherwise it is DBNull.
                if (MyDORVOTRO_Tools.GetBooleanValue(ItemsView.Rows[i]["Has a double registration unit"].ToString()))
                {
                    NewDataRow["QuantityInRegisterUnit"] = MyDORVOTRO_Tools.GetDoubleValue(ItemsView.Rows[i]["Quantity in register unit"].ToString(), 8);
                }
                else
                {
                    NewDataRow["QuantityInRegisterUnit"] = DBNull.Value;
                }

                // Only new rows need Add; matched rows were already changed in place.
                if (NewDataRowFlag == true)
                {
                    ItemsDataTable.Rows.Add(NewDataRow);
                }


            }
        }

        /// <summary>
        /// Clear all entries from transaction
        /// </summary>
        public bool ClearTransactionEntries()
        {
            #region Clear entries

            // Rows are deleted backwards so that the indexes stay valid while the collection
            // shrinks.
            for (int i = BOTransaction.EntriesListView.Rows.Count-1; i >=0 ; i--)
            {
                BOTransaction.EntriesListView.Rows[i].Delete();

            }
            // AcceptChanges commits the deletions, so the rows are removed outright instead of
            // remaining as pending deletes.
            BOTransaction.EntriesListView.AcceptChanges();
            #endregion

            #region Clear transaction comments

            // The comment is cleared after the entries, and the method returns true whatever
            // happened.
            BOTransaction.TransactionComment = "";

            #endregion

            return true;
        }

        /// <summary>
        /// Only calculates Item's Unit rate
        /// </summary>
        /// <param name="CurrentRow"></param>
        /// <param name="PrevRate"></param>
        /// <param name="NewRate"></param>
        /// <returns></returns>
        private bool CalculateUnitRate(DataRow CurrentRow, ref double PrevRate, ref double NewRate)
        {
            #region Fill in relative information
            Item MyItem = new Item();
            MyItem.SaleUnitIfIsNullGetUnit = true;
            // Returns false without logging an error when the row's item cannot be loaded.
            if (!MyItem.GetByID(MyDORVOTRO_Tools.GetIntValue(CurrentRow["OA_ItemsID"].ToString()), ActiveDatabase))
            {
                return false;
            }
            // Uses the unit already on the row, not a new value.
            string StockUnitID = CurrentRow["OA_StockUnitsID"].ToString();

            
                DataRow[] TempDataRows;

                #region Check whether currency belongs to item
                //The currency that was entered in

                if (MyDORVOTRO_Tools.GetIntValue(StockUnitID) != MyItem.OA_StockUnitsID)
                {
                    // This is the same membership check as in RealSetStockUnit, but it logs error
                    // 51162.
                    if (MyItem.ItemUnitsView.Rows.Count == 0)
                    {
                        ActiveDatabase.ErrorAdd(51162, "", "[" + StockUnitID + "] " + this.TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CalculateUnitRate", "DORVOTRO_Accounting");
                        return false;
                    }

                    TempDataRows = MyItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + StockUnitID + "'");
                    if (TempDataRows.Length == 0)
                    {
                        ActiveDatabase.ErrorAdd(51162, "", "[" + StockUnitID + "] " + this.TransactionsID_AndEntryIndexMessage(CurrentRow), "", ErrorTypeENUM.ErrorType_Error, System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location), this.GetType().Name, "CalculateUnitRate", "DORVOTRO_Accounting");
                        return false;
                    }
                }
                #endregion


                // Get Previous Unit for Item
                if (MyItem.OA_StockUnitsID != MyItem.OA_StockUnitsID_SaleUnit)
                {
                    // PrevRate becomes the Measure of the sale unit only when the sale unit
                    // differs from the base unit; otherwise the caller's value is kept, because
                    // this method never resets it to 1.
                    DataRow[] MyDataRows = MyItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + MyItem.OA_StockUnitsID_SaleUnit.ToString() + "'");
                    if (MyDataRows.Length != 0)
                    {
                        PrevRate = MyDORVOTRO_Tools.GetDoubleValue(MyDataRows[0]["Measure"].ToString(), 8);
                    }
                }

                // Get Current Unit for Item
                if (MyDORVOTRO_Tools.GetIntValue(StockUnitID) != MyItem.OA_StockUnitsID)
                {
                    // NewRate becomes the Measure of the row's unit when that unit is not the base
                    // unit. For example, a box with Measure 12 and a pack with Measure 6 give
                    // PrevRate 12 and NewRate 6.
                    DataRow[] MyDataRows = MyItem.ItemUnitsView.Select("RelatedOA_StockUnitsID = '" + StockUnitID + "'");
                    if (MyDataRows.Length != 0)
                    {
                        NewRate = (MyDORVOTRO_Tools.GetDoubleValue(MyDataRows[0]["Measure"].ToString(), 8));
                    }

                }

                return true;

            
            #endregion
        }

    }
}

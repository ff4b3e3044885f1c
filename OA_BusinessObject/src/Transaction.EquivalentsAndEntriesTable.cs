/*
 * Builds the stored entry rows of a transaction from the edited entries view. It derives nominal
 * amounts and rates from the two equivalent columns, spreads a disbalance over the entries after a
 * main entry, checks rates and currencies, and copies each view row into EntriesDataTable.
 * EntriesListView keeps separate debit and credit columns, while EntriesDataTable keeps one signed
 * value per quantity; Fill_EntriesDataTable walks the view in order and calls SetEntryOneRow for
 * each row. Shared fields carry state between calls: SaveOA_CurrenciesID and
 * ExistsRateFixInNonMaimEntry link SetIsRateFixedAndDetectDiffCurrency and DetectRate, and a ref
 * counter passes a main entry's disbalance action on to the entries after it. Two handlers, shaped
 * for the TableNewRow and RowDeleting events, fill defaults into new view rows and call
 * RejectChanges when CheckDocumentalConfirm refuses.
 */
using System;
using System.Linq;
using System.Data;
using GalmeBex;
using System.IO;
using System.Reflection;
namespace OA_BusinessObject
{    
	public partial class Transaction
	{    	
        /// <summary>
        /// Derives the nominal debit and credit amounts of one view row from its equivalents, plus
        /// whichever rate is not fixed at 1. Which branch runs depends on whether the row's
        /// currency is the second register currency, the first register currency, or some other
        /// currency. SecondSetValue stays raised for the whole method and is lowered only at the
        /// end.
        /// </summary>
        private void SetNominalValues(DataRow DR)
		{
            // The row takes the current value of the shared flag, which DetectRate sets, rather
            // than its own stored value.
            DR["Is rate fixed"] = ExistsRateFixInNonMaimEntry;
            double AmountSum = 0.0;
            SecondSetValue = true;

            // Both IDs are compared as strings. The second register currency is tested first, so
            // if both register IDs were equal this branch would win.
            if (DR["OA_CurrenciesID"].ToString() == ActiveDatabase.RegisterCurrenciesID2.ToString())
            {
                // In the second register currency, the amount equals equivalent2, so Rate2 is 1
                // and Rate becomes equivalent over amount. For example, amount 50 with equivalents
                // summing to 200 gives Rate 4.
                DR["Debit amount"] = DR["Debit equivalent2"];
                DR["Credit amount"] = DR["Credit equivalent2"];
                DR["Rate2"] = 1;
                AmountSum = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Debit amount"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(DR["Credit amount"].ToString(), 8), 8);
                // A zero amount sum leaves Rate unchanged rather than dividing by zero.
                if (AmountSum != 0)
                { DR["Rate"] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(DR["Debit equivalent"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(DR["Credit equivalent"].ToString(), 8)) / AmountSum, 8); }
            }
            else if (DR["OA_CurrenciesID"].ToString() == ActiveDatabase.RegisterCurrenciesID.ToString())
            {
                // This mirrors the branch above: the amount equals the first equivalent, Rate is
                // 1, and Rate2 is taken from the equivalent2 columns.
                DR["Debit amount"] = DR["Debit equivalent"];
                DR["Credit amount"] = DR["Credit equivalent"];
                DR["Rate"] = 1;
                AmountSum = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Debit amount"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(DR["Credit amount"].ToString(), 8), 8);
                if (AmountSum != 0)
                { DR["Rate2"] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(DR["Debit equivalent2"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(DR["Credit equivalent2"].ToString(), 8)) / AmountSum, 8); }
            }
            else
            {
                // For a foreign currency, the amount is the equivalent divided by Rate. For
                // example, Debit equivalent 200 at Rate 4 gives Debit amount 50; Debit equivalent2
                // 100 then gives Rate2 100 / 50 = 2.
                if (MyDORVOTRO_Tools.GetDoubleValue(DR["Rate"].ToString(), 8) != 0)
                {
                    DR["Debit amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Debit equivalent"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(DR["Rate"].ToString(), 8), 8);
                    DR["Credit amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Credit equivalent"].ToString(), 8) / MyDORVOTRO_Tools.GetDoubleValue(DR["Rate"].ToString(), 8), 8);
                    AmountSum = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(DR["Debit amount"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(DR["Credit amount"].ToString(), 8), 8);
                    if (AmountSum != 0)
                    { DR["Rate2"] = Math.Round((MyDORVOTRO_Tools.GetDoubleValue(DR["Debit equivalent2"].ToString(), 8) + MyDORVOTRO_Tools.GetDoubleValue(DR["Credit equivalent2"].ToString(), 8)) / AmountSum, 8); }
                }
                else
                {
                    // Without a usable Rate, the amounts are zeroed and Rate2 is left as it was.
                    DR["Debit amount"] = 0;
                    DR["Credit amount"] = 0;
                }
            }
            SecondSetValue = false;
		}
        /// <summary>
        /// Spreads Disbalance over the first equivalents of the rows after MainEntryIndex, up to
        /// and including PrevMainEntryIndex. Each row except the last is scaled by DisbalanceValue,
        /// and the last row receives whatever is left of SumEquivalent, so the rows always add up
        /// to SumEquivalent. For example, SumEquivalent 99, SumDistribute 90, Disbalance 9 and a
        /// first row of 30 give 30 + 30 × 9 / 90 = 33; the last row then gets 99 − 33 = 66. Entries
        /// are written on the side opposite the main amount.
        /// </summary>
        private void DistributEquivalentDisbalance(int MainEntryIndex,int PrevMainEntryIndex, double Disbalance, double SumEquivalent, double SumDistribute,bool MainAmountIsInDebit)
		{
            double TempAmount=SumEquivalent;
            double Window;
            // If PrevMainEntryIndex equals MainEntryIndex, no row is touched. The indexes must lie
            // inside EntriesListView.Rows.
            for (int i = MainEntryIndex + 1; i <= PrevMainEntryIndex ; i++)
			{
                DataRow DR = EntriesListView.Rows[i];
                if (i != PrevMainEntryIndex) 
                {
                
                    if (MainAmountIsInDebit)
                    {
                        Window =DisbalanceValue(MyDORVOTRO_Tools.GetDoubleValue(DR["Credit equivalent"].ToString(), 8),Disbalance,SumDistribute);
                        DR["Debit equivalent"] = 0;  DR["Credit equivalent"] = Window ; 
                        // Only the running remainder is rounded to 8 places; each Window is
                        // written exactly as computed.
                        TempAmount -= Window;TempAmount = Math.Round(TempAmount,8); 
                    }
                    else
                    {
                        Window = DisbalanceValue(MyDORVOTRO_Tools.GetDoubleValue(DR["Debit equivalent"].ToString(), 8), Disbalance, SumDistribute);
                        DR["Debit equivalent"] = Window;  DR["Credit equivalent"] = 0;  
                        TempAmount -= Window; TempAmount = Math.Round(TempAmount, 8); 
                    }
                }
                else
                {
                    // The closing row absorbs rounding and scaling leftovers, which keeps the
                    // group balanced against SumEquivalent.
                    if (MainAmountIsInDebit) { DR["Debit equivalent"] = 0; DR["Credit equivalent"] = TempAmount; }
                    else { DR["Debit equivalent"] = TempAmount; DR["Credit equivalent"] = 0; }
                }
			}; 

		}
        /// <summary>
        /// Same distribution as DistributEquivalentDisbalance, but it reads and writes the Debit
        /// and Credit equivalent2 columns, so the second equivalent is balanced independently with
        /// its own sums.
        /// </summary>
        private void DistributEquivalentDisbalance2(int MainEntryIndex, int PrevMainEntryIndex, double Disbalance, double SumEquivalent, double SumDistribute, bool MainAmountIsInDebit)
        {
            double TempAmount = SumEquivalent;
            double Window;
            for (int i = MainEntryIndex + 1; i <= PrevMainEntryIndex; i++)
            {
                DataRow DR = EntriesListView.Rows[i];
                if (i != PrevMainEntryIndex)
                {

                    if (MainAmountIsInDebit)
                    {
                        Window = DisbalanceValue(MyDORVOTRO_Tools.GetDoubleValue(DR["Credit equivalent2"].ToString(), 8), Disbalance, SumDistribute);
                        DR["Debit equivalent2"] = 0; DR["Credit equivalent2"] = Window;
                        TempAmount -= Window; TempAmount = Math.Round(TempAmount, 8);
                    }
                    else
                    {
                        Window = DisbalanceValue(MyDORVOTRO_Tools.GetDoubleValue(DR["Debit equivalent2"].ToString(), 8), Disbalance, SumDistribute);
                        DR["Debit equivalent2"] = Window; DR["Credit equivalent2"] = 0;
                        TempAmount -= Window; TempAmount = Math.Round(TempAmount, 8);
                    }
                }
                else
                {
                    if (MainAmountIsInDebit) { DR["Debit equivalent2"] = 0; DR["Credit equivalent2"] = TempAmount; }
                    else { DR["Debit equivalent2"] = TempAmount; DR["Credit equivalent2"] = 0; }
                }
            };
        }
        /// <summary>
        /// Scales Amount by its share of the disbalance: Amount × (1 + Disbalance / SumBalance).
        /// For example, 30 with Disbalance 9 and SumBalance 90 gives 33. A zero SumBalance returns
        /// 0, which wipes the row's value rather than keeping it.
        /// </summary>
        private double DisbalanceValue(double Amount, double Disbalance, double SumBalance)
        {
            if (SumBalance != 0) return Amount + Amount * Disbalance / SumBalance;
            return 0;
        }
        
        
        /// <summary>
        /// Validates one view row and updates shared flags. It returns false after logging an error
        /// when a non-fixed zero rate meets a non-zero amount, or when no currency is set.
        /// Otherwise it returns true, after possibly raising ExistsRateFixInNonMaimEntry and
        /// isDiffCurrency.
        /// </summary>
        private bool DetectRate(DataRow DR,int EntryIndex)
		{
            // A zero rate is only an error when the rate is not fixed and there is something to
            // convert.
            if (MyDORVOTRO_Tools.GetBooleanValue(DR["Is rate fixed"].ToString()) == false && MyDORVOTRO_Tools.GetDoubleValue(DR["Rate"].ToString(), 8) == 0)
			{
                if (MyDORVOTRO_Tools.GetDoubleValue(DR["Debit amount"].ToString(), 8) != 0 || MyDORVOTRO_Tools.GetDoubleValue(DR["Credit amount"].ToString(), 8) != 0)
				{
                    ActiveDatabase.ErrorAdd(51046, "", "<T>Check entry index</T>" + TransactionsID_AndEntryIndexMessage(DR), "", ErrorTypeENUM.ErrorType_Error,
                        Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                        this.GetType().Name, "DetectRate", "DORVOTRO_Accounting", 0);
                    return false;
				}
			}
            // A missing or unparsable currency is reported even when the amounts are zero.
            if (MyDORVOTRO_Tools.GetIntValue(DR["OA_CurrenciesID"].ToString()) == 0)
			{
                ActiveDatabase.ErrorAdd(51047, "", "<T>Check entry index</T>" + TransactionsID_AndEntryIndexMessage(DR), "", ErrorTypeENUM.ErrorType_Error,
                    Path.GetFileName(Assembly.GetExecutingAssembly().Location),
                        this.GetType().Name, "DetectRate", "DORVOTRO_Accounting", 0);
                return false; 
			}
            // Only fixed-rate rows on balance accounts raise the flag; nonbalance accounts are
            // ignored. The flag is never lowered here.
            if (MyDORVOTRO_Tools.GetBooleanValue(DR["Is rate fixed"].ToString()) == true && MyDORVOTRO_Tools.GetBooleanValue(DR["Account nonbalance"].ToString()) == false)
                              
            { ExistsRateFixInNonMaimEntry = true; }
            
            // The comparison uses the row at EntryIndex in EntriesListView, not the DR argument.
            // SaveOA_CurrenciesID is set by SetIsRateFixedAndDetectDiffCurrency, and a value of 0
            // disables the check.
            if (SaveOA_CurrenciesID != 0 && SaveOA_CurrenciesID!= MyDORVOTRO_Tools.GetIntValue(EntriesListView.Rows[EntryIndex]["OA_CurrenciesID"].ToString()))  
            { isDiffCurrency = true; }
            return true;
		}
        /// <summary>
        /// Records DR's currency in SaveOA_CurrenciesID, then walks the rows after EntryIndex until
        /// the next row marked as a main entry. While ExistsRateFixInNonMaimEntry is set, it marks
        /// every balance-account row in that group as rate-fixed. It raises isDiffCurrency if any
        /// row in the group uses another currency.
        /// </summary>
        private void SetIsRateFixedAndDetectDiffCurrency(System.Data.DataRow DR, int EntryIndex)
        {
            SaveOA_CurrenciesID = MyDORVOTRO_Tools.GetIntValue(DR["OA_CurrenciesID"].ToString());
            for (int i = EntryIndex + 1; i < EntriesListView.Rows.Count; i++)
			{
                System.Data.DataRow DR2 = EntriesListView.Rows[i];
                // The walk stops at the next main entry, so only the current group is affected;
                // without one, it runs to the last row.
                if (MyDORVOTRO_Tools.GetBooleanValue(DR2["Main entry"].ToString())) return;
                if (ExistsRateFixInNonMaimEntry) 
                { 
                    if (! MyDORVOTRO_Tools.GetBooleanValue(DR2["Account nonbalance"].ToString()))  DR2["Is rate fixed"] = true; 
                }
                if (SaveOA_CurrenciesID != 0 && SaveOA_CurrenciesID!= MyDORVOTRO_Tools.GetIntValue(DR2["OA_CurrenciesID"].ToString())) { isDiffCurrency = true; }
			}

        }
			/// <summary>
			/// Synchronises EntriesDataTable with EntriesListView. For a new transaction the table
			/// is rebuilt from scratch. Otherwise existing rows are matched by OA_EntriesID and
			/// updated, unmatched view rows are appended, and stored rows left unmarked are
			/// deleted. View rows are processed in order, because SetEntryOneRow carries the main
			/// entry's disbalance action to the rows after it.
			/// </summary>
			public void Fill_EntriesDataTable()
				{ 
			
				System.Data.DataRow DR, SelectDR_Entry;
                // Holds the disbalance action of the most recent main entry. It starts at 0 for
                // any rows that come before the first main entry.
                int ActionInCaseDisbalanceInMainEntry=0;


                //Удаление всех строк или установка признаков в поле [FieldBoolean]
                if (UpdateAction == ActionTypeENUM.ActionType_Addnew)
                { EntriesDataTable.Clear(); }
                else
				{ 
					// FieldBoolean works as a "still present" mark: cleared here, set again for
					// every view row that is matched or added, and checked at the end.
					for(int i=0;i<EntriesDataTable.Rows.Count;i++)  
					{ DR=EntriesDataTable.Rows[i]; DR["FieldBoolean"]=DBNull.Value; }
				}


			//Добавление отсутствующих и коррекция существующих проводок
			DataRow[] ARowEntrys;int FindIndex = 0;bool AddEntryDR;
			AddEntryDR = false;
            // The rows are taken once, sorted by OA_EntriesID, before any are added, so rows
            // appended during this loop are never found by the search.
            ARowEntrys= EntriesDataTable.Select("","[OA_EntriesID]");
            for (int i = 0; i < EntriesListView.Rows.Count; i++)
			{

                SelectDR_Entry = EntriesListView.Rows[i];
                //Поиск DataTable

                AddEntryDR = false;
                int Index = -1;
				if (UpdateAction != ActionTypeENUM.ActionType_Addnew)
				{
					// Only view rows with a positive OA_EntriesID can match a stored row; new
					// entries always get a new row.
					if (MyDORVOTRO_Tools.GetIntValue(SelectDR_Entry["OA_EntriesID"].ToString()) > 0)
					{
                        // FindIndex passes on the position of the previous match to
                        // FindInDataTable.
                        Index = MyDORVOTRO_Tools.FindInDataTable(ARowEntrys, "OA_EntriesID", SelectDR_Entry["OA_EntriesID"].ToString(), FindIndex, false);
					}
				}
				if (Index == -1) { AddEntryDR = true; }else{ FindIndex = Index;}

                if (AddEntryDR) { DR = EntriesDataTable.NewRow(); }else{ DR = ARowEntrys[Index];}

                // The new row is filled before it is added to the table, so it enters the
                // collection already complete.
                SetEntryOneRow(DR, SelectDR_Entry, i, ref ActionInCaseDisbalanceInMainEntry);

                // New rows are marked as well, so the clean-up pass below keeps them.
                if (UpdateAction != ActionTypeENUM.ActionType_Addnew) { DR["FieldBoolean"] = true; }
                if (AddEntryDR ) { EntriesDataTable.Rows.Add(DR); }


                }
		//Удаление отсутствующих проводок
		if (UpdateAction != ActionTypeENUM.ActionType_Addnew)
		{ 
			AddEntryDR = false;
            // The loop runs backwards because Delete removes rows that were only added from the
            // collection and shifts later indexes; walking down keeps the remaining indexes valid.
            for (int i = EntriesDataTable.Rows.Count - 1; i >= 0; i--)
						{
                            DR = EntriesDataTable.Rows[i];
                            if (DBNull.Value.Equals(EntriesDataTable.Rows[i]["FieldBoolean"])) { EntriesDataTable.Rows[i].Delete(); }
						}  
		}
             
	}

	/// <summary>
	/// Copies one view row into an entries row and converts each debit/credit pair into one signed
	/// column: debit stays positive and credit is negated. For example, Credit amount 25 gives
	/// Amount −25. If both sides are non-zero, the credit check runs last and wins. As a side
	/// effect, it also writes the sequence number back into the view row and updates the running
	/// disbalance action.
	/// </summary>
	private void SetEntryOneRow(System.Data.DataRow MyRow, System.Data.DataRow MyViewRow, int i, ref int ActionInCaseDisbalanceInMainEntry)
		{
				
                MyRow["OA_AccountsID"] = MyViewRow["OA_AccountsID"];
                MyRow["Comment"] = MyViewRow["Comment"];
			
			
                // Zero defaults make the stored values 0 when both sides are empty.
                MyRow["Amount"] = 0;
                MyRow["Equivalent"] = 0; MyRow["Equivalent2"] = 0; 
                MyRow["Quantity"] = 0;
                MyRow["Stock"] = 0; MyRow["StockAvailable"] = 0;
                if (MyDORVOTRO_Tools.GetDoubleValue(MyViewRow["Debit amount"].ToString(), 8) != 0)
                { MyRow["Amount"] = MyDORVOTRO_Tools.GetDoubleValue(MyViewRow["Debit amount"].ToString(), 8); }
                if (MyDORVOTRO_Tools.GetDoubleValue(MyViewRow["Credit amount"].ToString(), 8) != 0)
                { MyRow["Amount"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(MyViewRow["Credit amount"].ToString(), 8) * -1, 8); }
                if (MyDORVOTRO_Tools.GetDoubleValue(MyViewRow["Debit equivalent"].ToString(), 8) != 0)
                { MyRow["Equivalent"] = MyDORVOTRO_Tools.GetDoubleValue(MyViewRow["Debit equivalent"].ToString(), 8); }
                if (MyDORVOTRO_Tools.GetDoubleValue(MyViewRow["Credit equivalent"].ToString(), 8) != 0)
                { MyRow["Equivalent"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(MyViewRow["Credit equivalent"].ToString(), 8) * -1, 8); }
                if (MyDORVOTRO_Tools.GetDoubleValue(MyViewRow["Debit equivalent2"].ToString(), 8) != 0)
                { MyRow["Equivalent2"] = MyDORVOTRO_Tools.GetDoubleValue(MyViewRow["Debit equivalent2"].ToString(), 8); }
                if (MyDORVOTRO_Tools.GetDoubleValue(MyViewRow["Credit equivalent2"].ToString(), 8) != 0)
                { MyRow["Equivalent2"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(MyViewRow["Credit equivalent2"].ToString(), 8) * -1, 8); }

				

                
                //Средства учёта количества 
                if (MyDORVOTRO_Tools.GetDoubleValue(MyViewRow["Debit quantity"].ToString(), 8) != 0)
                { MyRow["Quantity"] = MyDORVOTRO_Tools.GetDoubleValue(MyViewRow["Debit quantity"].ToString(), 8); }
                if (MyDORVOTRO_Tools.GetDoubleValue(MyViewRow["Credit quantity"].ToString(), 8) != 0)
                { MyRow["Quantity"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(MyViewRow["Credit quantity"].ToString(), 8) * -1, 8); }

                if (MyDORVOTRO_Tools.GetDoubleValue(MyViewRow["Debit stock"].ToString(), 8) != 0)
                { MyRow["Stock"] = MyDORVOTRO_Tools.GetDoubleValue(MyViewRow["Debit stock"].ToString(), 8); }
                if (MyDORVOTRO_Tools.GetDoubleValue(MyViewRow["Credit stock"].ToString(), 8) != 0)
                { MyRow["Stock"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(MyViewRow["Credit stock"].ToString(), 8) * -1, 8); }

                if (MyDORVOTRO_Tools.GetDoubleValue(MyViewRow["Debit stock available"].ToString(), 8) != 0)
                { MyRow["StockAvailable"] = MyDORVOTRO_Tools.GetDoubleValue(MyViewRow["Debit stock available"].ToString(), 8); }
                if (MyDORVOTRO_Tools.GetDoubleValue(MyViewRow["Credit stock available"].ToString(), 8) != 0)
                { MyRow["StockAvailable"] = Math.Round(MyDORVOTRO_Tools.GetDoubleValue(MyViewRow["Credit stock available"].ToString(), 8) * -1, 8); }


                //Тривиальные поля
				//Об обратной проводке
				//Отрицательное значение во вьюхе документа означает обратную проводку
                MyRow["IsReverseEntry"] = 0;
                // Any negative equivalent or stock on either side marks the row as a reverse
                // entry; amount and quantity are not checked.
                if (MyDORVOTRO_Tools.GetDoubleValue(MyViewRow["Debit equivalent"].ToString(), 8) < 0
                    || MyDORVOTRO_Tools.GetDoubleValue(MyViewRow["Credit equivalent"].ToString(), 8) < 0
                    || MyDORVOTRO_Tools.GetDoubleValue(MyViewRow["Debit stock"].ToString(), 8) < 0
                    || MyDORVOTRO_Tools.GetDoubleValue(MyViewRow["Credit stock"].ToString(), 8) < 0)
                { MyRow["IsReverseEntry"] = 1; }
			
                MyRow["StockRegisterRate"] = MyViewRow["Stock register rate"];
                MyRow["MainEntry"] = MyDORVOTRO_Tools.GetBooleanValue(MyViewRow["Main entry"].ToString());
                MyRow["Rate"] = MyViewRow["Rate"];
                
				
                MyRow["Rate2"] = MyViewRow["Rate2"];

                // The sequence number is rebuilt from the position in the view, starting at 1, and
                // written to both rows.
                MyViewRow["Sequence number"] = i+1;
                MyRow["SequenceNumber"] = MyViewRow["Sequence number"];
                MyRow["Memorial"] = MyViewRow["Memorial"];
                MyRow["IsRateFixed"] = MyViewRow["Is rate fixed"];
                MyRow["InternalTurnOver"] = 0;
                
                MyRow["MainEntryID"] = MyViewRow["MainEntryID"];
                MyRow["OA_CashflowCategoriesID"] = MyViewRow["OA_CashflowCategoriesID"];
                MyRow["OA_CurrenciesID"] = MyViewRow["OA_CurrenciesID"];
                MyRow["OA_CostCentreID"] = MyViewRow["OA_CostCentreID"];
                MyRow["OA_CostUnitID"] = MyViewRow["OA_CostUnitID"];
                MyRow["OA_StockUnitsID"] = MyViewRow["OA_StockUnitsID"];
                MyRow["OA_TransactionsID"] = MyViewRow["OA_TransactionsID"];
				MyRow["RelatedOA_EntriesID"] = MyViewRow["Related OA_EntriesID"];
                MyRow["RelatedOA_TransactionsID"] = MyViewRow["Related OA_TransactionsID"];
                MyRow["AmountCalculationType"] = MyViewRow["Amount calculation type"];
                // A main entry records its own action and updates the shared counter; each
                // following entry copies the last main entry's value. Here the flag is compared
                // with the exact text "True".
                if (MyViewRow["Main entry"].ToString() == "True")
                {
                    MyRow["ActionInCaseDisbalance"] = MyViewRow["Action in case disbalance"];
                    ActionInCaseDisbalanceInMainEntry = MyDORVOTRO_Tools.GetIntValue(MyViewRow["Action in case disbalance"].ToString());

                }
                else { MyRow["ActionInCaseDisbalance"] = ActionInCaseDisbalanceInMainEntry; }
                MyRow["OA_SalaryResultsID"] = MyViewRow["OA_SalaryResultsID"];
                MyRow["RelatedSequenceNumber"] = MyViewRow["Related sequence number"];
                MyRow["TransferWithinCostCentreGroup"] = 0;

		}

		/// <summary>
		/// When CheckDocumentalConfirm refuses, this calls RejectChanges on the row being deleted.
		/// </summary>
		private void OnRowDeleting(object sender, System.Data.DataRowChangeEventArgs args)
		{
            //Подтверждение документов:
            //проверка запрета
            if (!CheckDocumentalConfirm()) { args.Row.RejectChanges(); return; }
		}



        /// <summary>
        /// Fills defaults into a new view row. The first entry takes currency, cost centre and cost
        /// unit from the first parameters row and is made a main entry. Later entries copy these
        /// values from the last row that is not deleted. Nothing is filled when
        /// CheckDocumentalConfirm refuses.
        /// </summary>
        private void OnTableNewRow(object sender, System.Data.DataTableNewRowEventArgs args)
		{

            // The early return also skips ClearStockFields and leaves SecondSetValue untouched.
            if (!CheckDocumentalConfirm()) { return; }
            SecondSetValue = true;
            if (EntriesListView.Rows.Count == 0)
			{
                args.Row["Currency"] = ParametersView.Rows[0]["Register currency"];
                args.Row["OA_CurrenciesID"] = ParametersView.Rows[0]["RegisterCurrenciesID"];
                args.Row["Cost centre"] = ParametersView.Rows[0]["Cost centre name"];
                args.Row["OA_CostCentreID"] = ParametersView.Rows[0]["OA_CostCentreID"];
                args.Row["Cost unit"] = ParametersView.Rows[0]["Cost unit name"];
                if (!DBNull.Value.Equals(ParametersView.Rows[0]["OA_CostCentreGroupID"]))
                { args.Row["OA_CostCentreGroupID"] = ParametersView.Rows[0]["OA_CostCentreGroupID"]; }
                args.Row["OA_CostUnitID"] = ParametersView.Rows[0]["OA_CostUnitID"];
                args.Row["Main entry"] = 1;
                // Called after the currency ID is stored, passing the register currency ID as
                // text.
                SetOA_CurrenciesID(ParametersView.Rows[0]["RegisterCurrenciesID"].ToString(),args.Row);
                args.Row["Sequence number"] = 1;
			}
			else
			{ 
				// Trailing deleted rows are skipped. If every row is deleted, LastEntryIndex ends
				// at −1 and only the stock fields are cleared.
				int LastEntryIndex = EntriesListView.Rows.Count - 1;
				//не берём удалённые строки 
                for (int i = LastEntryIndex; i >= 0; i--)
				{if (!(EntriesListView.Rows[i].RowState == DataRowState.Deleted)) { break; } LastEntryIndex -= 1; }
				
				//если не всегда удалялись
				if (LastEntryIndex >= 0)
				{
					args.Row["Currency"] = EntriesListView.Rows[LastEntryIndex]["Currency"];
					args.Row["OA_CurrenciesID"] = EntriesListView.Rows[LastEntryIndex]["OA_CurrenciesID"];
					args.Row["Rate"] = EntriesListView.Rows[LastEntryIndex]["Rate"];
					args.Row["Rate2"] = EntriesListView.Rows[LastEntryIndex]["Rate2"];
					args.Row["Cost centre"] = EntriesListView.Rows[LastEntryIndex]["Cost centre"];
					args.Row["OA_CostCentreID"] = EntriesListView.Rows[LastEntryIndex]["OA_CostCentreID"];
					args.Row["Cost unit"] = EntriesListView.Rows[LastEntryIndex]["Cost unit"];

                    string TempStr; 
                    // The cost centre group is read from OA_CostCentre for the copied cost centre
                    // ID, using the active database's connections and transactions. An empty
                    // result leaves the column unset.
                    TempStr= MyDORVOTRO_Tools.GetValue("OA_CostCentreGroupID", "OA_CostCentre", "OA_CostCentreID=" + MyDORVOTRO_Tools.GetIntValue(EntriesListView.Rows[LastEntryIndex]["OA_CostCentreID"].ToString()).ToString()
                        , this.ActiveDatabase.DBCeConnection, this.ActiveDatabase.DBConnection, this.ActiveDatabase.CommandTimeout
                        , this.ActiveDatabase.oCeTrans, this.ActiveDatabase.oTrans);
                    if (TempStr != "") { args.Row["OA_CostCentreGroupID"] = MyDORVOTRO_Tools.GetIntValue(TempStr); }
					args.Row["OA_CostUnitID"] = EntriesListView.Rows[LastEntryIndex]["OA_CostUnitID"];
					// The count includes deleted rows, so the number can run ahead of the visible
					// positions; Fill_EntriesDataTable renumbers rows later.
					args.Row["Sequence number"] = EntriesListView.Rows.Count + 1;
					args.Row["Is rate fixed"] = false; 
					// Called only after currency, rates and cost fields are copied, with Is rate
					// fixed cleared just before.
					CalculareNewDebitOrCredit(args.Row);
				}
			}
            ClearStockFields(args.Row); 
			SecondSetValue = false;
		}
	}
}

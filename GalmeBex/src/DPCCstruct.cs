/*
 * Plain value type holding the options of a period and filter selection. It has paired groups of
 * flags: one says which tabs and check boxes to show, and the other holds their chosen state. It
 * also carries dates, a split period, a cross-rate currency, and ID and display strings. Because
 * it is a struct, each assignment copies it, so edits to a copy never reach the original.
 */
using System;

namespace GalmeBex
{
    public struct DPCCstruct
    {

        public bool ShowDiapazonTab;
        public bool ShowCurrencyTab;
        public bool ShowCostCentreTab;
        public bool ShowCostUnitTab;
        public bool ShowDiapazon;

        public string PeriodDatePrompt;
        public string PeriodDatePromptDLL_NameForTranslate;
       
        public bool ShowDate;

        public bool ShowDiapazonSplit;

        public bool ShowZeroResultsCheckBox;
        public bool ShowStockValuesCheckBox;
        public bool ShowFinanceValuesCheckBox;
        public bool ShowIncludeInternalTurnsCheckBox;
        public bool ShowShowableUnitsCheckBox;
        public bool ShowStockAccountBalanceAveragingCheckBox;
        public bool ShowCrossRateCheckBox;
        public bool ShowEquivalentCheckBox;
        public bool ShowEquivalentCheckBox2;
        

        
        /// <summary>
        /// These are chosen states, kept apart from the Show...CheckBox visibility flags above. A
        /// default instance leaves all of them false.
        /// </summary>
        public bool ShowZeroResults;
        public bool ShowStockValues;
        public bool ShowFinanceValues;
        public bool IncludeInternalTurns;
        public bool ShowableUnits;
        public bool StockAccountBalanceAveraging;
        public bool ShowEquivalent;
        public bool ShowEquivalent2;



        /// <summary>
        /// Holds default(DateTime), which is DateTime.MinValue, until assigned.
        /// </summary>
        public DateTime DiapazonStartDate;
        public DateTime DiapazonEndDate;
        public SplitPeiodTypeENUM DiapazonSplitPeriod;

        public DateTime Date;

        public bool ShowConsolidateCurrencies;
        public bool ShowCrossRate;

        public string CrossRateCurrency;
        
      

        public bool ChooseOneCurrency;
        public bool ChooseOneCostCentre;
        public bool ChooseOneCostUnit;

        /// <summary>
        /// The getter turns a null backing field into an empty string, so a default struct reads ""
        /// here. The setter still stores null as given.
        /// </summary>
        string _CurrenciesIDs;
        public string CurrenciesIDs
        {
            get { if (_CurrenciesIDs == null) { return ""; } return _CurrenciesIDs; }
            set { this._CurrenciesIDs = value; }
        }

        string _CostCentreIDs;
        public string CostCentreIDs
        {
            get { if (_CostCentreIDs == null) { return ""; } return _CostCentreIDs; }
            set { this._CostCentreIDs = value; }
        }

        /// <summary>
        /// This is a plain field with no such guard, so a default instance yields null, unlike
        /// CurrenciesIDs and CostCentreIDs.
        /// </summary>
        public string CostUnitIDs;

        

        public string CurrenciesForShow;
        public string CostCentreForShow;
        public string CostUnitForShow;

    }
}

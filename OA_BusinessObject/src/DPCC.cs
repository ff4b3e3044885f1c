/*
 * Holds one set of selection settings in a DPCCstruct and exposes each setting as a COM-visible
 * property that reads or writes that struct. The settings are a Diapazon start and end date with a
 * split period, a single date, currency, cost-centre and cost-unit choices, and a set of display
 * and value flags. ClearStruc replaces the struct with a fresh one and seeds the dates and, by
 * default, the tab flags, while Structure passes the whole struct in or out. GetXML_FromDPCCstruct
 * turns a struct into a single DPCC element with one attribute per field, and SetXML_ToDPCCstruct
 * reads that text back into a new struct; both work on the struct they are given rather than on
 * _DPCC. The writer and the reader must agree on every attribute name, and the writer must produce
 * text that bool.Parse, Convert.ToDateTime and Enum.IsDefined accept.
 */
using System;
using System.Xml;
using System.Runtime.InteropServices;
using GalmeBex; // class DORVOTRO_TOOLS

namespace OA_BusinessObject
{
    /// <summary>
    /// This code being used By :
    /// Clients -> Selectors Screen
    /// Reports -> Criteria Screen name=  DPCCScreen
    /// </summary>
    [ComVisible(true)]
    public class DPCC
    {
        /// <summary>
        /// Helper from GalmeBex that only the XML writer uses. Every boolean and string field
        /// passes through its GetBooleanValue or GetStringValue before it becomes attribute text.
        /// </summary>
        DORVOTRO_Tools MyDORVOTRO_Tools = new DORVOTRO_Tools(); 
        /// <summary>
        /// The single store behind the properties below. ClearStruc swaps in a new instance and the
        /// Structure setter replaces it wholesale, so a property always reads whatever was last
        /// assigned here.
        /// </summary>
        DPCCstruct _DPCC = new DPCCstruct();
        /// <summary>
        /// Kept on the object itself rather than in _DPCC, so ClearStruc, Structure and the XML
        /// methods neither reset, expose nor write it.
        /// </summary>
        public byte[] CurrencyImage;

        #region  DPCC Property

        /// <summary>
        /// Gives callers the whole settings struct, which is the form the XML methods take and
        /// return. Assigning it replaces every setting at once with no checks, including IDs that
        /// the CostCentreIDs and CostUnitIDs setters would otherwise normalise.
        /// </summary>
        public DPCCstruct Structure {
            get {
                return this._DPCC;
            }
            set {
                this._DPCC = value;
            }
        }

        /// <summary>
        /// Replaces _DPCC with a new struct, so any field not set here keeps the starting value of
        /// a fresh DPCCstruct. With SetDefaults true, ShowDiapazon and the Diapazon, currency,
        /// cost-centre and cost-unit tab flags are switched on; with false they keep their starting
        /// values. The dates are seeded from the clock either way: called at 09:30, Date and
        /// DiapazonStartDate get 09:30 today and DiapazonEndDate gets 09:30 tomorrow.
        /// </summary>
        public void ClearStruc(Boolean SetDefaults = true)
        {
            this._DPCC = new DPCCstruct();
            if (SetDefaults)
            {
                this._DPCC.ShowDiapazon = true;
                this._DPCC.ShowDiapazonTab = true;
                this._DPCC.ShowCurrencyTab = true;
                this._DPCC.ShowCostCentreTab = true;
                this._DPCC.ShowCostUnitTab = true;
            }
            this._DPCC.Date = DateTime.Now;
            this._DPCC.DiapazonStartDate = DateTime.Now;
            // AddDays(1) keeps the same time of day, so the default range spans exactly 24 hours
            // and its end is never before its start.
            this._DPCC.DiapazonEndDate = DateTime.Now.AddDays(1);
            this._DPCC.Date = DateTime.Now;
        }
        /// <summary>
        /// Like most properties below, this one reads and writes the same-named field of _DPCC with
        /// no validation, and later reads of Structure see the change.
        /// </summary>
        public Boolean ShowDiapazonTab
        {
            get
            {
                return this._DPCC.ShowDiapazonTab;
            }
            set
            {
                this._DPCC.ShowDiapazonTab = value;
            }
        }
        /// <summary>
        /// On save this text passes through GetStringValue; on load the attribute text is taken as
        /// it stands.
        /// </summary>
        public string PeriodDatePrompt
        {
            get
            {
                return this._DPCC.PeriodDatePrompt;
            }
            set
            {
                this._DPCC.PeriodDatePrompt = value;
            }
        }
        public Boolean ShowDiapazon
        {
            get
            {
                return this._DPCC.ShowDiapazon;
            }
            set
            {
                this._DPCC.ShowDiapazon = value;
            }
        }
        /// <summary>
        /// Stored and saved independently of DiapazonSplitPeriod; neither setter changes the other.
        /// </summary>
        public Boolean ShowDiapazonSplit
        {
            get
            {
                return this._DPCC.ShowDiapazonSplit;
            }
            set
            {
                this._DPCC.ShowDiapazonSplit = value;
            }
        }
        #region PeriodDatePromptDLL_NameForTranslate
        public string PeriodDatePromptDLL_NameForTranslate
        {
            get
            {
                return this._DPCC.PeriodDatePromptDLL_NameForTranslate;
            }
            set
            {
                this._DPCC.PeriodDatePromptDLL_NameForTranslate = value;
            }
        }
        #endregion
        /// <summary>
        /// Neither this setter nor the DiapazonEndDate setter checks that the start is not after
        /// the end; only ClearStruc sets the pair together.
        /// </summary>
        public DateTime DiapazonStartDate
        {
            get
            {
                return this._DPCC.DiapazonStartDate;
            }
            set
            {
                this._DPCC.DiapazonStartDate = value;
            }
        }
        public DateTime DiapazonEndDate
        {
            get
            {
                return this._DPCC.DiapazonEndDate;
            }
            set
            {
                this._DPCC.DiapazonEndDate = value;
            }
        }
        /// <summary>
        /// Saved to XML as the member name. On load, a name that is not a defined member leaves
        /// this field unchanged instead of stopping the read.
        /// </summary>
        public SplitPeiodTypeENUM DiapazonSplitPeriod
        {
            get
            {
                return this._DPCC.DiapazonSplitPeriod;
            }
            set
            {
                this._DPCC.DiapazonSplitPeriod = value;
            }
        }
        /// <summary>
        /// Read-only text for display. Enum.ToString gives the member name, or the number as text
        /// when the stored value matches no member, so an undefined value such as 42 gives "42".
        /// </summary>
        public string DiapazonSplitPeriodName
        {
            get
            {
                return this._DPCC.DiapazonSplitPeriod.ToString();
            }
        }
        public Boolean ShowDate
        {
            get
            {
                return this._DPCC.ShowDate;
            }
            set
            {
                this._DPCC.ShowDate = value;
            }
        }
        public DateTime Date
        {
            get
            {
                return this._DPCC.Date;
            }
            set
            {
                this._DPCC.Date = value;
            }
        }
        public Boolean ShowCurrencyTab
        {
            get
            {
                return this._DPCC.ShowCurrencyTab;
            }
            set
            {
                this._DPCC.ShowCurrencyTab = value;
            }
        }
        public Boolean ChooseOneCurrency
        {
            get
            {
                return this._DPCC.ChooseOneCurrency;
            }
            set
            {
                this._DPCC.ChooseOneCurrency = value;
            }
        }
        /// <summary>
        /// Unlike the CostCentreIDs and CostUnitIDs setters, this one stores the text as given, so
        /// "0" is kept rather than cleared.
        /// </summary>
        public string CurrenciesIDs
        {
            get
            {
                return this._DPCC.CurrenciesIDs;
            }
            set
            {
                this._DPCC.CurrenciesIDs = value;
            }
        }
        /// <summary>
        /// The ID lists and their ForShow texts are separate fields; setting one never updates the
        /// other.
        /// </summary>
        public string CurrenciesForShow
        {
            get
            {
                return this._DPCC.CurrenciesForShow;
            }
            set
            {
                this._DPCC.CurrenciesForShow = value;
            }
        }
        /// <summary>
        /// The checkbox flags here have separately stored counterparts (ShowCrossRate,
        /// ShowEquivalent, ShowEquivalent2), each with its own XML attribute, and nothing here
        /// keeps a pair in step.
        /// </summary>
        public Boolean ShowCrossRateCheckBox
        {
            get
            {
                return this._DPCC.ShowCrossRateCheckBox;
            }
            set
            {
                this._DPCC.ShowCrossRateCheckBox = value;
            }
        }
        public Boolean ShowEquivalentCheckBox
        {
            get
            {
                return this._DPCC.ShowEquivalentCheckBox;
            }
            set
            {
                this._DPCC.ShowEquivalentCheckBox = value;
            }
        }
        public Boolean ShowEquivalentCheckBox2
        {
            get
            {
                return this._DPCC.ShowEquivalentCheckBox2;
            }
            set
            {
                this._DPCC.ShowEquivalentCheckBox2 = value;
            }
        }
        public Boolean ShowEquivalent
        {
            get
            {
                return this._DPCC.ShowEquivalent;
            }
            set
            {
                this._DPCC.ShowEquivalent = value;
            }
        }
        public Boolean ShowEquivalent2
        {
            get
            {
                return this._DPCC.ShowEquivalent2;
            }
            set
            {
                this._DPCC.ShowEquivalent2 = value;
            }
        }
        public Boolean ShowConsolidateCurrencies
        {
            get
            {
                return this._DPCC.ShowConsolidateCurrencies;
            }
            set
            {
                this._DPCC.ShowConsolidateCurrencies = value;
            }
        }
        
        public Boolean ShowCrossRate
        {
            get
            {
                return this._DPCC.ShowCrossRate;
            }
            set
            {
                this._DPCC.ShowCrossRate = value;
            }
        }
        public string CrossRateCurrency
        {
            get
            {
                return this._DPCC.CrossRateCurrency;
            }
            set
            {
                this._DPCC.CrossRateCurrency = value;
            }
        }
        public Boolean ShowCostCentreTab
        {
            get
            {
                return this._DPCC.ShowCostCentreTab;
            }
            set
            {
                this._DPCC.ShowCostCentreTab = value;
            }
        }
        public Boolean ChooseOneCostCentre
        {
            get
            {
                return this._DPCC.ChooseOneCostCentre;
            }
            set
            {
                this._DPCC.ChooseOneCostCentre = value;
            }
        }
        /// <summary>
        /// Stores the value, then treats a lone "0" with any surrounding spaces as no selection: "
        /// 0 " becomes "", while "0,3" or "10" are kept. A null value is stored first, and the Trim
        /// call then throws a NullReferenceException.
        /// </summary>
        public string CostCentreIDs
        {
            get
            {
                return this._DPCC.CostCentreIDs;
            }
            set
            {
                this._DPCC.CostCentreIDs = value;
                // The clearing assigns through this same setter again. That second pass stops
                // because "" does not trim to "0".
                if (this.CostCentreIDs.Trim() == "0") this.CostCentreIDs = "";
            }
        }
        public string CostCentreForShow
        {
            get
            {
                return this._DPCC.CostCentreForShow;
            }
            set
            {
                this._DPCC.CostCentreForShow = value;
            }
        }
        public Boolean ShowCostUnitTab
        {
            get
            {
                return this._DPCC.ShowCostUnitTab;
            }
            set
            {
                this._DPCC.ShowCostUnitTab = value;
            }
        }
        public Boolean ChooseOneCostUnit
        {
            get
            {
                return this._DPCC.ChooseOneCostUnit;
            }
            set
            {
                this._DPCC.ChooseOneCostUnit = value;
            }
        }
        /// <summary>
        /// Same normalisation as CostCentreIDs: the value is stored, then a trimmed "0" is replaced
        /// with "" through a second pass of this setter.
        /// </summary>
        public string CostUnitIDs
        {
            get
            {
                return this._DPCC.CostUnitIDs;
            }
            set
            {
                this._DPCC.CostUnitIDs = value;
                if (this.CostUnitIDs.Trim() == "0") this.CostUnitIDs = "";
            }
        }
        public string CostUnitForShow
        {
            get
            {
                return this._DPCC.CostUnitForShow;
            }
            set
            {
                this._DPCC.CostUnitForShow = value;
            }
        }
        // Ex: CheckBox Values
        public Boolean ShowZeroResultsCheckBox
        {
            get
            {
                return this._DPCC.ShowZeroResultsCheckBox;
            }
            set
            {
                this._DPCC.ShowZeroResultsCheckBox = value;
            }
        }
        public Boolean ShowStockValuesCheckBox
        {
            get
            {
                return this._DPCC.ShowStockValuesCheckBox;
            }
            set
            {
                this._DPCC.ShowStockValuesCheckBox = value;
            }
        }
        public Boolean ShowFinanceValuesCheckBox
        {
            get
            {
                return this._DPCC.ShowFinanceValuesCheckBox;
            }
            set
            {
                this._DPCC.ShowFinanceValuesCheckBox = value;
            }
        }
        public Boolean ShowIncludeInternalTurnsCheckBox
        {
            get
            {
                return this._DPCC.ShowIncludeInternalTurnsCheckBox;
            }
            set
            {
                this._DPCC.ShowIncludeInternalTurnsCheckBox = value;
            }
        }
        public Boolean ShowShowableUnitsCheckBox
        {
            get
            {
                return this._DPCC.ShowShowableUnitsCheckBox;
            }
            set
            {
                this._DPCC.ShowShowableUnitsCheckBox = value;
            }
        }
        public Boolean ShowStockAccountBalanceAveragingCheckBox
        {
            get
            {
                return this._DPCC.ShowStockAccountBalanceAveragingCheckBox;
            }
            set
            {
                this._DPCC.ShowStockAccountBalanceAveragingCheckBox = value;
            }
        }

        /// <summary>
        /// This field and its XML attribute are separate from ShowZeroResultsCheckBox. The same
        /// pairing holds for the stock, finance, internal-turns, showable-units and averaging flags
        /// below, and nothing keeps a pair in step.
        /// </summary>
        public Boolean ShowZeroResults
        {
            get
            {
                return this._DPCC.ShowZeroResults;
            }
            set
            {
                this._DPCC.ShowZeroResults = value;
            }
        }
        public Boolean ShowStockValues
        {
            get
            {
                return this._DPCC.ShowStockValues;
            }
            set
            {
                this._DPCC.ShowStockValues = value;
            }
        }
        public Boolean ShowFinanceValues
        {
            get
            {
                return this._DPCC.ShowFinanceValues;
            }
            set
            {
                this._DPCC.ShowFinanceValues = value;
            }
        }
        public Boolean IncludeInternalTurns
        {
            get
            {
                return this._DPCC.IncludeInternalTurns;
            }
            set
            {
                this._DPCC.IncludeInternalTurns = value;
            }
        }
        public Boolean ShowableUnits
        {
            get
            {
                return this._DPCC.ShowableUnits;
            }
            set
            {
                this._DPCC.ShowableUnits = value;
            }
        }
        public Boolean StockAccountBalanceAveraging
        {
            get
            {
                return this._DPCC.StockAccountBalanceAveraging;
            }
            set
            {
                this._DPCC.StockAccountBalanceAveraging = value;
            }
        }


        #endregion        

        #region DPCC XML  Stuff

        /// <summary>
        /// Serialises the struct it is given, not _DPCC, so callers pass Structure to save the
        /// current settings. The result is a declaration followed by one empty DPCC element that
        /// carries every field as an attribute, such as &lt;DPCC ShowDiapazonTab="..." ... /&gt;.
        /// SetXML_ToDPCCstruct reads this text back.
        /// </summary>
        public string GetXML_FromDPCCstruct(DPCCstruct pDPCCstruct)
        {
            XmlDocument XmlDoc = new XmlDocument();
            XmlDeclaration dec = XmlDoc.CreateXmlDeclaration("1.0", null, null);
            // XML requires the declaration to be the first node, so it is appended before the root
            // element. With null encoding and standalone arguments, it carries only the version.
            XmlDoc.AppendChild(dec);

            XmlElement XmlElementMain = XmlDoc.CreateElement("DPCC");
            GetXmlElement_FromDPCCstruct(pDPCCstruct, ref XmlElementMain);
            XmlDoc.AppendChild(XmlElementMain);

            // OuterXml returns the declaration and the element as one string, with no added
            // indentation or line breaks.
            return XmlDoc.OuterXml.ToString();
        }

        /// <summary>
        /// Writes each field as an attribute on the given element. The element is changed in place,
        /// and ref is not needed for that. Booleans and strings pass through the DORVOTRO_Tools
        /// helpers, and the dates use the "O" format. The attribute names must stay in step with
        /// the reader, which needs every one of them.
        /// </summary>
        public void GetXmlElement_FromDPCCstruct(DPCCstruct pDPCCstruct, ref XmlElement MainRoot)
        {
            // bool.ToString gives "True" or "False" before the helper sees it. Whatever the helper
            // returns must still be text that bool.Parse accepts, or loading stops at this
            // attribute.
            MainRoot.SetAttribute("ShowDiapazonTab", MyDORVOTRO_Tools.GetBooleanValue(pDPCCstruct.ShowDiapazonTab.ToString()).ToString());
            MainRoot.SetAttribute("ShowCurrencyTab", MyDORVOTRO_Tools.GetBooleanValue(pDPCCstruct.ShowCurrencyTab.ToString()).ToString());
            MainRoot.SetAttribute("ShowCostCentreTab", MyDORVOTRO_Tools.GetBooleanValue(pDPCCstruct.ShowCostCentreTab.ToString()).ToString());
            MainRoot.SetAttribute("ShowCostUnitTab", MyDORVOTRO_Tools.GetBooleanValue(pDPCCstruct.ShowCostUnitTab.ToString()).ToString());
            MainRoot.SetAttribute("ShowDiapazon", MyDORVOTRO_Tools.GetBooleanValue(pDPCCstruct.ShowDiapazon.ToString()).ToString());
            // XmlDocument escapes characters such as &, < and quotes when the text is produced,
            // and the reader gets the unescaped value back from the attribute.
            MainRoot.SetAttribute("PeriodDatePrompt", MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.PeriodDatePrompt).ToString());
            MainRoot.SetAttribute("PeriodDatePromptDLL_NameForTranslate", MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.PeriodDatePromptDLL_NameForTranslate).ToString());
            MainRoot.SetAttribute("ShowDate", MyDORVOTRO_Tools.GetBooleanValue(pDPCCstruct.ShowDate.ToString()).ToString());
            MainRoot.SetAttribute("ShowDiapazonSplit", MyDORVOTRO_Tools.GetBooleanValue(pDPCCstruct.ShowDiapazonSplit.ToString()).ToString());
            MainRoot.SetAttribute("ShowZeroResultsCheckBox", MyDORVOTRO_Tools.GetBooleanValue(pDPCCstruct.ShowZeroResultsCheckBox.ToString()).ToString());
            MainRoot.SetAttribute("ShowStockValuesCheckBox", MyDORVOTRO_Tools.GetBooleanValue(pDPCCstruct.ShowStockValuesCheckBox.ToString()).ToString());
            MainRoot.SetAttribute("ShowFinanceValuesCheckBox", MyDORVOTRO_Tools.GetBooleanValue(pDPCCstruct.ShowFinanceValuesCheckBox.ToString()).ToString());
            MainRoot.SetAttribute("ShowIncludeInternalTurnsCheckBox", MyDORVOTRO_Tools.GetBooleanValue(pDPCCstruct.ShowIncludeInternalTurnsCheckBox.ToString()).ToString());
            MainRoot.SetAttribute("ShowShowableUnitsCheckBox", MyDORVOTRO_Tools.GetBooleanValue(pDPCCstruct.ShowShowableUnitsCheckBox.ToString()).ToString());
            MainRoot.SetAttribute("ShowStockAccountBalanceAveragingCheckBox", MyDORVOTRO_Tools.GetBooleanValue(pDPCCstruct.ShowStockAccountBalanceAveragingCheckBox.ToString()).ToString());
            MainRoot.SetAttribute("ShowCrossRateCheckBox", MyDORVOTRO_Tools.GetBooleanValue(pDPCCstruct.ShowCrossRateCheckBox.ToString()).ToString());
            MainRoot.SetAttribute("ShowEquivalentCheckBox", MyDORVOTRO_Tools.GetBooleanValue(pDPCCstruct.ShowEquivalentCheckBox.ToString()).ToString());
            MainRoot.SetAttribute("ShowEquivalentCheckBox2", MyDORVOTRO_Tools.GetBooleanValue(pDPCCstruct.ShowEquivalentCheckBox2.ToString()).ToString());

            // The value flags are written under their own attribute names after the checkbox
            // flags. The reader looks each attribute up by name, so their order here does not
            // matter.
            MainRoot.SetAttribute("ShowZeroResults", MyDORVOTRO_Tools.GetBooleanValue(pDPCCstruct.ShowZeroResults.ToString()).ToString());
            MainRoot.SetAttribute("ShowStockValues", MyDORVOTRO_Tools.GetBooleanValue(pDPCCstruct.ShowStockValues.ToString()).ToString());
            MainRoot.SetAttribute("ShowFinanceValues", MyDORVOTRO_Tools.GetBooleanValue(pDPCCstruct.ShowFinanceValues.ToString()).ToString());
            MainRoot.SetAttribute("IncludeInternalTurns", MyDORVOTRO_Tools.GetBooleanValue(pDPCCstruct.IncludeInternalTurns.ToString()).ToString());
            MainRoot.SetAttribute("ShowableUnits", MyDORVOTRO_Tools.GetBooleanValue(pDPCCstruct.ShowableUnits.ToString()).ToString());
            MainRoot.SetAttribute("StockAccountBalanceAveraging", MyDORVOTRO_Tools.GetBooleanValue(pDPCCstruct.StockAccountBalanceAveraging.ToString()).ToString());
            MainRoot.SetAttribute("ShowEquivalent", MyDORVOTRO_Tools.GetBooleanValue(pDPCCstruct.ShowEquivalent.ToString()).ToString());
            MainRoot.SetAttribute("ShowEquivalent2", MyDORVOTRO_Tools.GetBooleanValue(pDPCCstruct.ShowEquivalent2.ToString()).ToString());

            // The "O" round-trip format keeps fractional seconds and, for local or UTC values, the
            // offset or Z marker. When the reader parses text with such a marker, it gets the
            // value back as local time.
            MainRoot.SetAttribute("DiapazonStartDate", pDPCCstruct.DiapazonStartDate.ToString("O"));
            MainRoot.SetAttribute("DiapazonEndDate", pDPCCstruct.DiapazonEndDate.ToString("O"));
            // Enum.ToString gives the member name, and the reader accepts it only if
            // Enum.IsDefined finds that exact name.
            MainRoot.SetAttribute("DiapazonSplitPeriod", pDPCCstruct.DiapazonSplitPeriod.ToString());
            MainRoot.SetAttribute("Date", pDPCCstruct.Date.ToString("O"));
            MainRoot.SetAttribute("ShowConsolidateCurrencies", MyDORVOTRO_Tools.GetBooleanValue(pDPCCstruct.ShowConsolidateCurrencies.ToString()).ToString());
            MainRoot.SetAttribute("ShowCrossRate", MyDORVOTRO_Tools.GetBooleanValue(pDPCCstruct.ShowCrossRate.ToString()).ToString());
            MainRoot.SetAttribute("CrossRateCurrency", MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CrossRateCurrency).ToString());
            MainRoot.SetAttribute("ChooseOneCurrency", MyDORVOTRO_Tools.GetBooleanValue(pDPCCstruct.ChooseOneCurrency.ToString()).ToString());
            MainRoot.SetAttribute("ChooseOneCostCentre", MyDORVOTRO_Tools.GetBooleanValue(pDPCCstruct.ChooseOneCostCentre.ToString()).ToString());
            MainRoot.SetAttribute("ChooseOneCostUnit", MyDORVOTRO_Tools.GetBooleanValue(pDPCCstruct.ChooseOneCostUnit.ToString()).ToString());
            // These lists are written as stored. The "0" clearing in the property setters is not
            // repeated here, so a struct assigned through Structure can carry "0" into the XML.
            MainRoot.SetAttribute("CurrenciesIDs", MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesIDs).ToString());
            MainRoot.SetAttribute("CostCentreIDs", MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostCentreIDs).ToString());
            MainRoot.SetAttribute("CostUnitIDs", MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostUnitIDs).ToString());
            MainRoot.SetAttribute("CurrenciesForShow", MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CurrenciesForShow).ToString());
            MainRoot.SetAttribute("CostCentreForShow", MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostCentreForShow).ToString());
            MainRoot.SetAttribute("CostUnitForShow", MyDORVOTRO_Tools.GetStringValue(pDPCCstruct.CostUnitForShow).ToString());


            return;
        }

        /// <summary>
        /// Builds a new struct from XML made by GetXML_FromDPCCstruct and returns it without
        /// touching _DPCC. Callers assign the result to Structure to apply it.
        /// </summary>
        public DPCCstruct SetXML_ToDPCCstruct(string DPCCstructXML)
        {
            DPCCstruct MyDPCCstruct = new DPCCstruct();
            // An empty string skips parsing. The nine string fields the writer uses become "", and
            // every other field keeps the starting value of a new DPCCstruct.
            if (DPCCstructXML == "")
            {
                MyDPCCstruct.CurrenciesIDs = "";
                MyDPCCstruct.CostCentreIDs = "";
                MyDPCCstruct.CostUnitIDs = "";
                MyDPCCstruct.CurrenciesForShow = "";
                MyDPCCstruct.CostCentreForShow = "";
                MyDPCCstruct.CostUnitForShow = "";
                MyDPCCstruct.CrossRateCurrency = "";
                MyDPCCstruct.PeriodDatePrompt = "";
                MyDPCCstruct.PeriodDatePromptDLL_NameForTranslate = "";
                return MyDPCCstruct;
            }

            XmlDocument XmlDocMain = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities referred to in
            // the text.
            XmlDocMain.XmlResolver = null;
            // Malformed text throws an XmlException here, outside the reader's try block, so the
            // exception reaches the caller.
            XmlDocMain.LoadXml(DPCCstructXML);
            // GetElementsByTagName searches the whole document, and only the first DPCC element it
            // finds is read. If there is none, the reader's first lookup fails inside its try
            // block and the struct comes back with its starting values.
            XmlNodeList xnMainRoot = XmlDocMain.GetElementsByTagName("DPCC");
            SetXmlNodeList_ToDPCCstruct(xnMainRoot, ref MyDPCCstruct);

            return MyDPCCstruct;
        }

        /// <summary>
        /// Copies the attributes of the first node in MainRoot into MyDPCCstruct one field at a
        /// time; ref lets the caller's variable receive the writes. Booleans go through bool.Parse
        /// and dates through Convert.ToDateTime. Strings are taken as they stand, without the
        /// GetStringValue step the writer uses.
        /// </summary>
        public void SetXmlNodeList_ToDPCCstruct(XmlNodeList MainRoot, ref DPCCstruct MyDPCCstruct)
        {
            // All assignments share one try block whose catch swallows every exception, so the
            // first missing attribute or unparsable value ends the read without an error. If
            // ShowDate were absent, the seven fields from ShowDiapazonTab to
            // PeriodDatePromptDLL_NameForTranslate would be set, and ShowDate and every field
            // after it would be left as they were.
            try
            {
                // Screen Display 
                MyDPCCstruct.ShowDiapazonTab = bool.Parse(MainRoot.Item(0).Attributes["ShowDiapazonTab"].Value.ToString());
                MyDPCCstruct.ShowCurrencyTab = bool.Parse(MainRoot.Item(0).Attributes["ShowCurrencyTab"].Value.ToString());
                MyDPCCstruct.ShowCostCentreTab = bool.Parse(MainRoot.Item(0).Attributes["ShowCostCentreTab"].Value.ToString());
                MyDPCCstruct.ShowCostUnitTab = bool.Parse(MainRoot.Item(0).Attributes["ShowCostUnitTab"].Value.ToString());
                MyDPCCstruct.ShowDiapazon = bool.Parse(MainRoot.Item(0).Attributes["ShowDiapazon"].Value.ToString());
                MyDPCCstruct.PeriodDatePrompt = MainRoot.Item(0).Attributes["PeriodDatePrompt"].Value.ToString();
                MyDPCCstruct.PeriodDatePromptDLL_NameForTranslate = MainRoot.Item(0).Attributes["PeriodDatePromptDLL_NameForTranslate"].Value.ToString();
                MyDPCCstruct.ShowDate = bool.Parse(MainRoot.Item(0).Attributes["ShowDate"].Value.ToString());
                MyDPCCstruct.ShowDiapazonSplit = bool.Parse(MainRoot.Item(0).Attributes["ShowDiapazonSplit"].Value.ToString());
                MyDPCCstruct.ShowZeroResultsCheckBox = bool.Parse(MainRoot.Item(0).Attributes["ShowZeroResultsCheckBox"].Value.ToString());
                MyDPCCstruct.ShowStockValuesCheckBox = bool.Parse(MainRoot.Item(0).Attributes["ShowStockValuesCheckBox"].Value.ToString());
                MyDPCCstruct.ShowFinanceValuesCheckBox = bool.Parse(MainRoot.Item(0).Attributes["ShowFinanceValuesCheckBox"].Value.ToString());
                MyDPCCstruct.ShowIncludeInternalTurnsCheckBox = bool.Parse(MainRoot.Item(0).Attributes["ShowIncludeInternalTurnsCheckBox"].Value.ToString());
                MyDPCCstruct.ShowShowableUnitsCheckBox = bool.Parse(MainRoot.Item(0).Attributes["ShowShowableUnitsCheckBox"].Value.ToString());
                MyDPCCstruct.ShowStockAccountBalanceAveragingCheckBox = bool.Parse(MainRoot.Item(0).Attributes["ShowStockAccountBalanceAveragingCheckBox"].Value.ToString());
                MyDPCCstruct.ShowCrossRateCheckBox = bool.Parse(MainRoot.Item(0).Attributes["ShowCrossRateCheckBox"].Value.ToString());
                MyDPCCstruct.ShowEquivalentCheckBox = bool.Parse(MainRoot.Item(0).Attributes["ShowEquivalentCheckBox"].Value.ToString());
                MyDPCCstruct.ShowEquivalentCheckBox2 = bool.Parse(MainRoot.Item(0).Attributes["ShowEquivalentCheckBox2"].Value.ToString());

                MyDPCCstruct.ShowZeroResults = bool.Parse(MainRoot.Item(0).Attributes["ShowZeroResults"].Value.ToString());
                MyDPCCstruct.ShowStockValues = bool.Parse(MainRoot.Item(0).Attributes["ShowStockValues"].Value.ToString());
                MyDPCCstruct.ShowFinanceValues = bool.Parse(MainRoot.Item(0).Attributes["ShowFinanceValues"].Value.ToString());
                MyDPCCstruct.IncludeInternalTurns = bool.Parse(MainRoot.Item(0).Attributes["IncludeInternalTurns"].Value.ToString());
                MyDPCCstruct.ShowableUnits = bool.Parse(MainRoot.Item(0).Attributes["ShowableUnits"].Value.ToString());
                MyDPCCstruct.StockAccountBalanceAveraging = bool.Parse(MainRoot.Item(0).Attributes["StockAccountBalanceAveraging"].Value.ToString());
                MyDPCCstruct.ShowEquivalent = bool.Parse(MainRoot.Item(0).Attributes["ShowEquivalent"].Value.ToString());
                MyDPCCstruct.ShowEquivalent2 = bool.Parse(MainRoot.Item(0).Attributes["ShowEquivalent2"].Value.ToString());

                // Convert.ToDateTime parses with the current culture, which also accepts the ISO
                // text written with "O".
                MyDPCCstruct.DiapazonStartDate = Convert.ToDateTime(MainRoot.Item(0).Attributes["DiapazonStartDate"].Value.ToString());
                MyDPCCstruct.DiapazonEndDate = Convert.ToDateTime(MainRoot.Item(0).Attributes["DiapazonEndDate"].Value.ToString());
                string MyDiapazonSplitPeriod = MainRoot.Item(0).Attributes["DiapazonSplitPeriod"].Value.ToString();
                // Enum.IsDefined with a string matches a member name exactly, case included. An
                // unknown name, or a number written for an undefined value, leaves the field as it
                // was instead of letting Enum.Parse throw and skip the remaining fields.
                if (Enum.IsDefined(typeof(SplitPeiodTypeENUM), MyDiapazonSplitPeriod)) { MyDPCCstruct.DiapazonSplitPeriod = (SplitPeiodTypeENUM)Enum.Parse(typeof(SplitPeiodTypeENUM), MyDiapazonSplitPeriod); }
                MyDPCCstruct.Date = Convert.ToDateTime(MainRoot.Item(0).Attributes["Date"].Value.ToString());
                MyDPCCstruct.ShowConsolidateCurrencies = bool.Parse(MainRoot.Item(0).Attributes["ShowConsolidateCurrencies"].Value.ToString());
                MyDPCCstruct.ShowCrossRate = bool.Parse(MainRoot.Item(0).Attributes["ShowCrossRate"].Value.ToString());
                MyDPCCstruct.CrossRateCurrency = MainRoot.Item(0).Attributes["CrossRateCurrency"].Value.ToString();
                MyDPCCstruct.ChooseOneCurrency = bool.Parse(MainRoot.Item(0).Attributes["ChooseOneCurrency"].Value.ToString());
                MyDPCCstruct.ChooseOneCostCentre = bool.Parse(MainRoot.Item(0).Attributes["ChooseOneCostCentre"].Value.ToString());
                MyDPCCstruct.ChooseOneCostUnit = bool.Parse(MainRoot.Item(0).Attributes["ChooseOneCostUnit"].Value.ToString());
                // The ID lists are set directly on the struct, so the "0" clearing in the
                // CostCentreIDs and CostUnitIDs setters does not run here.
                MyDPCCstruct.CurrenciesIDs = MainRoot.Item(0).Attributes["CurrenciesIDs"].Value.ToString();
                MyDPCCstruct.CostCentreIDs = MainRoot.Item(0).Attributes["CostCentreIDs"].Value.ToString();
                MyDPCCstruct.CostUnitIDs = MainRoot.Item(0).Attributes["CostUnitIDs"].Value.ToString();
                // The ForShow texts are read independently of the ID lists, so nothing checks that
                // a list and its text describe the same selection.
                MyDPCCstruct.CurrenciesForShow = MainRoot.Item(0).Attributes["CurrenciesForShow"].Value.ToString();
                MyDPCCstruct.CostCentreForShow = MainRoot.Item(0).Attributes["CostCentreForShow"].Value.ToString();
                MyDPCCstruct.CostUnitForShow = MainRoot.Item(0).Attributes["CostUnitForShow"].Value.ToString();
            }
            catch
            {
            }
        }
        #endregion

    }
}

/*
 * Event data holding a sale-price reset reason and a cancel flag; unlike the reason, the flag can
 * be changed after construction.
 */
using GalmeBex;
using System;

namespace OA_BusinessObject
{
    public class BeforeProformaResetPricesEventArgs : EventArgs
    {
        private SalePriceChangingReasonENUM _ResetSalePriceReason;
        private bool _Cancel;
        public BeforeProformaResetPricesEventArgs(bool Cancel, SalePriceChangingReasonENUM ResetSalePriceReason)
        {
            this._Cancel = Cancel;
            this._ResetSalePriceReason = ResetSalePriceReason;
        }

        public bool Cancel
        {
            get { return _Cancel; }
            set { _Cancel = value; }
        }

        /// <summary>
        /// Has no setter, so the reason given to the constructor stays the same for every handler
        /// that reads it.
        /// </summary>
        public SalePriceChangingReasonENUM ResetSalePriceReason
        {
            get { return _ResetSalePriceReason; }
        }
    }
}

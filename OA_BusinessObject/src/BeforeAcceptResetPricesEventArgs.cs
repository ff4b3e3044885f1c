/*
 * Event data for accepting a sale price reset: it carries the reset reason, fixed at construction,
 * and a Cancel flag a handler may change.
 */
using System;
using GalmeBex;

namespace OA_BusinessObject
{
    public class BeforeAcceptResetPricesEventArgs : EventArgs
    {
        // Declarations
        private SalePriceChangingReasonENUM _ResetSalePriceReason;
        private bool _Cancel;


        public BeforeAcceptResetPricesEventArgs(bool Cancel, SalePriceChangingReasonENUM ResetSalePriceReason)
        {
            _Cancel = Cancel;
            _ResetSalePriceReason = ResetSalePriceReason;
        }

        /// <summary>
        /// Cancel is the only writable member; since the class is a reference type, a handler's
        /// change shows through the raiser's instance.
        /// </summary>
        public bool Cancel
        {
            get
            {
                return _Cancel;
            }
            set
            {
                _Cancel = value;
            }

        }

        public SalePriceChangingReasonENUM ResetSalePriceReason
        {
            get
            {
                return _ResetSalePriceReason;
            }
        }

    }
}

/*
 * Event data holding a cancel flag, which handlers may overwrite, and a prime-cost changing reason
 * that is set once in the constructor and then only read.
 */
using System;
using GalmeBex;

namespace OA_BusinessObject
{
    public class BeforeReturnFromCustomerResetPricesEventArgs : EventArgs
    {
        private PrimeCostChangingReasonENUM _ResetPrimeCostReason;
        private bool _Cancel;

        public BeforeReturnFromCustomerResetPricesEventArgs(bool Cancel, PrimeCostChangingReasonENUM ResetPrimeCostReason)
        {
            _Cancel = Cancel;
            _ResetPrimeCostReason = ResetPrimeCostReason;
        }

        /// <summary>
        /// Writable so a handler can change the value passed in; only code reading this property
        /// after the handlers run sees the change.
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

        public PrimeCostChangingReasonENUM ResetPrimeCostReason
        {
            get
            {
                return _ResetPrimeCostReason;
            }
        }
    }
}

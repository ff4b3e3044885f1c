/*
 * Carries the data for an event raised before prices are reset in a transfer. The reset reason is
 * fixed when the object is built, while Cancel stays writable so a handler can change it and the
 * code that raised the event can read it back.
 */
namespace OA_BusinessObject
{

    using System;

    using GalmeBex;

    public class BeforeTransferResetPricesEventArgs : EventArgs
    {

        SalePriceChangingReasonENUM _ResetSalePriceReason;
        bool _Cancel;

        public BeforeTransferResetPricesEventArgs(bool Cancel, SalePriceChangingReasonENUM ResetSalePriceReason)
        {
            _Cancel = Cancel;
            _ResetSalePriceReason = ResetSalePriceReason;
        }

        public bool Cancel
        {
            get { return _Cancel; }
            set { _Cancel = value; }
        }

        public SalePriceChangingReasonENUM ResetSalePriceReason
        {
            get { return _ResetSalePriceReason; }
        }

    }
}

using System;
using GalmeBex;

namespace OA_BusinessObject {

    /// <summary>
    /// Параметры события вызываемого перед вычислением цен продажи по уже сформированным заказам.
    /// </summary>
    public class BeforeOrdersFromByuersResetPricesEventArgs : EventArgs {

        /// <summary>
        /// The initial Cancel value is taken from the raiser, so it can start as true; handlers see
        /// it and may change it before the raiser reads it back.
        /// </summary>
        public BeforeOrdersFromByuersResetPricesEventArgs (Boolean Cancel, SalePriceChangingReasonENUM ResetSalePriceReason) {
            _Cancel = Cancel;
            _ResetSalePriceReason = ResetSalePriceReason;
        }

        private SalePriceChangingReasonENUM  _ResetSalePriceReason;
        private Boolean _Cancel;

        /// <summary>
        /// Отменить сброс цен.
        /// </summary>
        public Boolean Cancel {
            get { return _Cancel; }
            set { _Cancel = value; }
        }

        /// <summary>
        /// Read-only: handlers can see why prices are being reset but cannot change the reason.
        /// </summary>
        public SalePriceChangingReasonENUM ResetSalePriceReason {
            get { return _ResetSalePriceReason; }
        }

    }

}

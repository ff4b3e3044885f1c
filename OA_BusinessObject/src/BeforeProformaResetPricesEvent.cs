/*
 * Signature for handlers of the before-proforma reset-prices event, taking the sender and its
 * arguments.
 */
using GalmeBex;

namespace OA_BusinessObject {
    public delegate void BeforeProformaResetPricesEventHandler(object sender, BeforeProformaResetPricesEventArgs e);
}

/*
 * Signature for handlers of the before-return-from-customer reset-prices event, taking the sender
 * and arguments.
 */
using GalmeBex;

namespace OA_BusinessObject {
    public delegate void BeforeReturnFromCustomerResetPricesEventHandler(object sender, BeforeReturnFromCustomerResetPricesEventArgs e);
}

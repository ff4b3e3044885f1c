/*
 * Signature for handlers of the before-orders-from-buyers reset-prices event, taking the sender
 * and arguments.
 */
using GalmeBex;

namespace OA_BusinessObject {
    public delegate void BeforeOrdersFromByuersResetPricesEventHandler(object sender, BeforeOrdersFromByuersResetPricesEventArgs e);
}

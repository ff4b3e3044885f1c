/*
 * Signature for handlers of the before-orders-of-transfer reset-prices event, taking the sender
 * and arguments.
 */
using GalmeBex;

namespace OA_BusinessObject {
    public delegate void BeforeOrdersOfTransferResetPricesEventHandler(object sender, BeforeOrdersOfTransferResetPricesEventArgs e);
}

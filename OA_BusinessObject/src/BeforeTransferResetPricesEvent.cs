/*
 * Signature for handlers of the before-transfer reset-prices event, taking the sender and its
 * arguments.
 */
using GalmeBex;

namespace OA_BusinessObject {
    public delegate void BeforeTransferResetPricesEventHandler(object sender, BeforeTransferResetPricesEventArgs e);
}

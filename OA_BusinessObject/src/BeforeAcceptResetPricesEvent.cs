/*
 * Signature for handlers of the before-accept reset-prices event, taking the sender and its
 * arguments.
 */
using GalmeBex;

namespace OA_BusinessObject {
    public delegate void BeforeAcceptResetPricesEventHandler(object sender, BeforeAcceptResetPricesEventArgs e);
}

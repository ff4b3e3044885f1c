/*
 * Signature for handlers of the before-supply reset-prices event, taking the sender and its
 * arguments.
 */
using GalmeBex;

namespace OA_BusinessObject {
   public delegate void BeforeSupplyResetPricesEventHandler(object sender, BeforeSupplyResetPricesEventArgs e);
}

/*
 * Signature for handlers of the after-transaction-complete event, taking the sender and its event
 * arguments.
 */
namespace OA_BusinessObject {
    public delegate void AfterTransactionCompleteEventHandler(object sender, AfterTransactionCompleteEventArgs e);
}

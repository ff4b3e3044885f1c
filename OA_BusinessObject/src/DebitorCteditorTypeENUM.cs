/*
 * Two debitor or creditor kinds, where Organization is 0 and is the default.
 */
namespace OA_BusinessObject {
    public enum DebitorCteditorTypeENUM {
        Organization,
        Peson
    }
}

/*
 * Three account categories, numbered 0 to 2; Financial is the default value.
 */
namespace OA_BusinessObject {
    public enum AccountCategoryENUM {
        Financial,
        Item,
        DebitorCreditor
    }
}

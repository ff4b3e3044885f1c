/*
 * Two account types, where Active is 0 and is the default value.
 */
namespace OA_BusinessObject {
    public enum AccountTypeENUM { 
        Active,
        Passive
    }
}

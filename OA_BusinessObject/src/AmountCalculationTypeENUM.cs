/*
 * None is 2 here, so the default value is CreditAmountCalculation, not None.
 */
namespace OA_BusinessObject {
    public enum AmountCalculationTypeENUM {
        CreditAmountCalculation,
        DebitAmountCalculation,
        None
    }
}

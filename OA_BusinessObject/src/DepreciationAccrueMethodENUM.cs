/*
 * Seven depreciation accrual methods, numbered 0 to 6, with None as the default.
 */
namespace OA_BusinessObject {
    public enum DepreciationAccrueMethodENUM { 
        None,
        Taxation,
        Linear,
        WithProduction,
        SumOfNumbers,
        Doubled,
        Budgetary
    }
}

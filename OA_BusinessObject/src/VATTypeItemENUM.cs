namespace OA_BusinessObject
{
    /// <summary>
    /// Item VAT type; same numbers as VATTypeENUM but without Undefined.
    /// </summary>
    public enum VATTypeItemENUM { 
        /// <summary>
        /// Стандартная
        /// </summary>
        Standard = 0,
        /// <summary>
        /// Нулевая
        /// </summary>
        ZeroRate = 1,
        /// <summary>
        /// Не облагается
        /// </summary> 
        Untaxed = 2
    }
}

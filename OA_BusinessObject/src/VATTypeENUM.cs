namespace OA_BusinessObject {
    /// <summary>
    /// VAT type for documents; Undefined is minus one, so zero stays Standard and other values
    /// match VATTypeItemENUM.
    /// </summary>
    public enum VATTypeENUM {
        /// <summary>
        /// Не определено
        /// </summary>
        Undefined = -1,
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

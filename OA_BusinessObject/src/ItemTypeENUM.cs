namespace OA_BusinessObject {
    /// <summary>
    /// Item kind; values are implicit, so reordering members changes stored numbers.
    /// </summary>
    public enum ItemTypeENUM {
        /// <summary>
        /// Товары
        /// </summary>
        Commodity,
        /// <summary>
        /// Основные средства
        /// </summary>
        FixedAsset,
        /// <summary>
        /// Услуги
        /// </summary>
        Service
    }
}

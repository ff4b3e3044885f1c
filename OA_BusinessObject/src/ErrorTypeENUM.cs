namespace OA_BusinessObject {
    /// <summary>
    /// Определяет тип ошибки, возникшей при обработке запроса.
    /// </summary>
    public enum ErrorTypeENUM : int {
        /// <summary>
        /// Тип ошибки не определен
        /// </summary>
        ErrorType_Notdetermined = 0,
        /// <summary>
        /// Произошла ошибка при обработке запроса.
        /// </summary>
        ErrorType_Error = 1,
        /// <summary>
        /// Данные не должны быть сохранены без устранения причин, вызвавших срабатывания
        /// (например Несоблюдение баланса документа).
        /// </summary>
        ErrorType_Warning = 2,
        /// <summary>
        /// Операция запрещена с учетом прав текущего пользователя.                            
        /// </summary>
        ErrorType_Permission = 3,
        /// <summary>
        /// Информационное сообщение, например отсутствие данных в ResultSet.
        /// </summary>
        ErrorType_Information = 4
    }
}

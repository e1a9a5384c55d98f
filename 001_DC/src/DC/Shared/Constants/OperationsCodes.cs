namespace DC.Shared.Constants
{
	/// <summary>
	/// Коды операций
	/// </summary>
	public static class OperationsCodes
	{
        /// <summary>
        /// Код операции Продажа
        /// </summary>
        public const string Sale = "1";

        /// <summary>
        /// Код операции Отмена
        /// </summary>
        public const string Void = "4";

        /// <summary>
        /// Код операции Тест связи
        /// </summary>
        public const string Test = "26";

        /// <summary>
        /// Код операции Сверка итогов
        /// </summary>
        public const string Settlement = "59";

        /// <summary>
        /// Код операции Кастомизированная команда 
        /// </summary>
        public const string Customized = "63";

        /// <summary>
        /// Код операции Загрузка мастер-ключей
        /// </summary>
        public const string LoadKeys = "76";

        /// <summary>
        /// Код операции Печать краткого отчета
        /// </summary>
        public const string ShortReport = "20";

        /// <summary>
        /// Код операции Печать полного отчета
        /// </summary>
        public const string FullReport = "21";

        /// <summary>
        /// Код операции Печать последнего чека
        /// </summary>
        public const string LastRecive = "22";
    }
}

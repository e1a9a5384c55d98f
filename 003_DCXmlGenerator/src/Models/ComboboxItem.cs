using System.ComponentModel;

namespace DC.XmlGenerator.Models
{
    /// <summary>
    /// Класс элемента комбобокса
    /// Получает перечисление и выводит описание перечисления
    /// </summary>
    public class ComboboxItem<TEnum>
    {
        private readonly string _title;
        /// <summary>
        /// Элемент перечисления
        /// </summary>
        public TEnum EnumItem { get; }
        public ComboboxItem(TEnum enumItem)
        {
            EnumItem = enumItem;

            /* Получаем описание элемента
             * перечисления из аттрибута элемента
             * и выводим в комбобокс
             */
            var fi = enumItem.GetType().GetField(enumItem.ToString());

            // Description attributes replace the enum name as the title; without one the enum
            // name is kept.
            var attributes =
                fi.GetCustomAttributes(false);

            if (!System.Array.Exists(attributes, a => a is DescriptionAttribute))
                _title = enumItem.ToString();

            foreach (var attr in attributes)
                if (attr is DescriptionAttribute)
                    _title = (attr as DescriptionAttribute).Description;
        }

        public override string ToString()
        {
            return _title;
        }

        /// <summary>
        /// Equality against a bare enum value lets SelectItem match a combobox entry by its enum
        /// directly, so the comparison is asymmetric with the enum's own Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is TEnum)
                return EnumItem.Equals((TEnum)obj);
            else
                return base.Equals(obj);
        }

        /// <summary>
        /// The hash follows the enum value so that items equal to the same enum value hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return EnumItem.GetHashCode();
        }

    }
}

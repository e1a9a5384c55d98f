using System;
using System.ComponentModel;

namespace DC.Shared.Models
{
    /// <summary>
    /// Combobox entry for an enum value. It shows the value's DescriptionAttribute text, or the
    /// value name when the field has no such attribute.
    /// </summary>
    public class ComboboxItem<TEnum>
    {
        private readonly string _title;
        public TEnum EnumItem { get; }

        public ComboboxItem(TEnum enumItem)
        {
            EnumItem = enumItem;
            var attributes = enumItem.GetType().GetField(enumItem.ToString()).GetCustomAttributes(false);

            // Without a Description attribute the value name is shown.
            if (!Array.Exists(attributes, a => a is DescriptionAttribute))
                _title = enumItem.ToString();

            foreach (object attr in attributes)
                if (attr is DescriptionAttribute)
                    _title = (attr as DescriptionAttribute).Description;
        }

        public override string ToString()
        {
            return _title;
        }

        /// <summary>
        /// Also equal to a bare TEnum value. ComboboxHelper.SelectItem relies on this.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is TEnum)
                return EnumItem.Equals((TEnum)obj);

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return EnumItem.GetHashCode();
        }
    }
}

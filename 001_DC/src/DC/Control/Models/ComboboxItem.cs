using System;
using System.ComponentModel;

namespace DC.Control.Models
{
    /// <summary>
    /// Wraps an enum value for a combo box; ToString gives the DescriptionAttribute text, or the
    /// value name when the field has no such attribute.
    /// </summary>
    public class ComboboxItem<TEnum>
    {
        private readonly string _title;

        public TEnum EnumItem { get; }

        public ComboboxItem(TEnum enumItem)
        {
            EnumItem = enumItem;

            var customAttributes = enumItem.GetType().GetField(enumItem.ToString()).GetCustomAttributes(false);

            if (!Array.Exists(customAttributes, a => a is DescriptionAttribute))
            {
                _title = enumItem.ToString();
            }

            foreach (var attribute in customAttributes)
            {
                if (attribute is DescriptionAttribute)
                {
                    _title = (attribute as DescriptionAttribute).Description;
                }
            }
        }

        public override string ToString()
        {
            return _title;
        }

        public override bool Equals(object obj)
        {
            // Compares equal to a bare enum value, so SelectItem can find the wrapper by the enum
            // it holds.
            if (obj is TEnum)
            {
                return EnumItem.Equals((TEnum)obj);
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return EnumItem.GetHashCode();
        }
    }
}

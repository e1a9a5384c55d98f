/*
 * Fills WinForms combo boxes from enum values or plugin descriptions, and selects entries again by
 * enum value.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using DC.XmlGenerator.Models;
using DualConnector;

namespace DC.XmlGenerator.Infrastructure
{
    public static class ComboboxHelper
    {
        /// <summary>
        /// T must be an enum type or GetValues throws. Each value is wrapped so the box shows its
        /// Description text, then the first item is selected.
        /// </summary>
        public static void InitializeComboboxFromEnum<T>(ComboBox comboBox)
        {
            var enumVals = System.Enum.GetValues(typeof(T));
            foreach (T val in enumVals)
            {
                comboBox.Items.Add(new ComboboxItem<T>(val));
            }
            if (comboBox.Items.Count > 0)
                comboBox.SelectedItem = comboBox.Items[0];
        }

        public static int InitializeComboboxFromPlugin(ComboBox comboBox, Dictionary<string, IPlugin> plugins)
        {
            foreach (var plugin in plugins.Values)
            {
                comboBox.Items.Add(plugin.PluginDescription);
            }
            if (comboBox.Items.Count > 0)
                comboBox.SelectedItem = comboBox.Items[0];

            // The count includes items the box already held, so an empty box with an empty
            // dictionary returns 0 and selects nothing.
            return comboBox.Items.Count;
        }

        public static void SelectItem<T>(ComboBox comboBox, T enumItem)
        {
            // ComboboxItem.Equals compares its wrapped enum with a raw T, so a plain enum value
            // finds its wrapper; when nothing matches, the current selection stays.
            foreach (var item in comboBox.Items)
                if (item.Equals(enumItem))
                {
                    comboBox.SelectedItem = item;
                    break;
                }
        }

        public static T GetEnumItem<T>(ComboboxItem<T> item) => item.EnumItem;
    }
}

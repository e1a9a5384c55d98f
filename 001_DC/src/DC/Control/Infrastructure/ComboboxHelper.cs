/*
 * Fills WPF combo boxes either from the members of an enum type or from a plugin dictionary, and
 * selects the first entry when there is one. Enum entries are wrapped in ComboboxItem, whose
 * Equals also accepts a bare enum value, so SelectItem can find an entry by its enum value.
 */
using DC.Control.Models;
using DualConnector;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace DC.Control.Infrastructure
{
    public static class ComboboxHelper
    {
        public static void InitializeComboboxFromEnum<T>(ComboBox comboBox)
        {
            foreach (T item in Enum.GetValues(typeof(T)))
            {
                comboBox.Items.Add(new ComboboxItem<T>(item));
            }

            if (comboBox.Items.Count > 0)
            {
                comboBox.SelectedItem = comboBox.Items[0];
            }
        }

        /// <summary>
        /// Adds each plugin's description string rather than the plugin itself, so the selected
        /// item is only that text; the returned count also includes any items already in the box.
        /// </summary>
        public static int InitializeComboboxFromPlugin(ComboBox comboBox, Dictionary<string, IPlugin> plugins)
        {
            foreach (var plugin in plugins.Values)
            {
                comboBox.Items.Add(plugin.PluginDescription);
            }

            if (comboBox.Items.Count > 0)
            {
                comboBox.SelectedItem = comboBox.Items[0];
            }

            return comboBox.Items.Count;
        }

        /// <summary>
        /// Selects the first matching item and leaves the selection unchanged when nothing matches.
        /// </summary>
        public static void SelectItem<T>(ComboBox comboBox, T enumItem)
        {
            foreach (var item in comboBox.Items)
            {
                if (item.Equals(enumItem))
                {
                    comboBox.SelectedItem = item;

                    return;
                }
            }
        }

        public static T GetEnumItem<T>(ComboboxItem<T> item)
        {
            return item.EnumItem;
        }
    }
}

/*
 * Fills WPF combo boxes from an enum, a plugin dictionary or a list of strings, and selects the
 * first entry whenever there is one. SelectItem then picks an entry by value.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using DC.Shared.Models;
using DualConnector;

namespace DC.Shared.Infrastructure
{
    public static class ComboboxHelper
    {
        public static void InitializeComboboxFromEnum<T>(ComboBox comboBox)
        {
            // Each value is wrapped in a ComboboxItem, which shows its Description text. Existing
            // items are kept, so a second call adds duplicates.
            foreach (T item in Enum.GetValues(typeof(T)))
                comboBox.Items.Add(new ComboboxItem<T>(item));

            if (comboBox.Items.Count > 0)
                comboBox.SelectedItem = comboBox.Items[0];
        }

        public static int InitializeComboboxFromPlugin(ComboBox comboBox, Dictionary<string, IPlugin> plugins)
        {
            foreach(IPlugin item in plugins.Values)
                comboBox.Items.Add(item.PluginDescription);

            if (comboBox.Items.Count > 0)
                    comboBox.SelectedItem = comboBox.Items[0];

            return comboBox.Items.Count;
        }

        public static void InitializeComboboxFromTerminalID(ComboBox comboBox, ICollection<string> directories)
        {
            // Unlike the other fillers, this one clears the box first.
            comboBox.Items.Clear();
            foreach (string item in directories)
                comboBox.Items.Add(item);

            if (comboBox.Items.Count > 0)
                comboBox.SelectedItem = comboBox.Items[0];
        }

        public static void SelectItem<T>(ComboBox comboBox, T enumItem)
        {
            foreach (var item in comboBox.Items)
                if (item.Equals(enumItem))
                {
                    comboBox.SelectedItem = item;
                    return;
                }
        }

        public static T GetEnumItem<T>(ComboboxItem<T> item)
        {
            return item.EnumItem;
        }
    }
}

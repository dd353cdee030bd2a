using System;
using System.Linq;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Manager.Helpers
{
    /// <summary>
    /// Reads and writes the styles that the editor windows keep under a preset name. An item holds
    /// at most one live style per preset; nothing is saved here, the caller saves the item.
    /// </summary>
    public static class PresetHelper
    {
        /// <summary>
        /// A set preset adds its style or updates the one there; an unset preset removes it, so a
        /// style never stored is dropped from the list and a stored one is marked Deleted.
        /// </summary>
        public static void UpdatePreset(TemplateItem item, string preset, bool isSet, string propertyName, string propertyValue)
        {
            var style = GetPreset(item, preset);
            if (isSet)
            {
                if (style == null)
                {
                    style = new TemplateItemStyle { ObjectState = ObjectState.Added, ID = Guid.NewGuid().ToString(), TemplateItemId = item.ID, Preset = preset };
                    item.ItemStyles.Add(style);
                }
                else if (style.ObjectState == ObjectState.Unchanged)
                {
                    style.ObjectState = ObjectState.Modified;
                }
                style.PropertyName = propertyName;
                style.PropertyValue = propertyValue;
            }
            else if (style?.ObjectState == ObjectState.Added)
            {
                item.ItemStyles.Remove(style);
            }
            else if (style != null)
            {
                style.ObjectState = ObjectState.Deleted;
            }
        }

        /// <summary>
        /// Ticks the box when the preset is set and shows its value in the text box, if one is given.
        /// </summary>
        public static void GetTextPreset(TemplateItem item, string preset, CheckBox checkBox, TextBox textBox)
        {
            var style = GetPreset(item, preset);
            if (style != null)
            {
                checkBox.IsChecked = true;
                if (textBox != null)
                {
                    textBox.Text = style.PropertyValue;
                }
            }
        }

        /// <summary>
        /// Ticks the box when the preset is set and shows its number without the unit, e.g. 12 for "12px".
        /// </summary>
        public static void GetNumericPreset(TemplateItem item, string preset, CheckBox checkBox, NumericUpDown numericUpDown)
        {
            var style = GetPreset(item, preset);
            if (style != null)
            {
                checkBox.IsChecked = true;
                numericUpDown.Value = style.PropertyValue.ConvertUnitToDouble();
            }
        }

        /// <summary>
        /// Hands the preset's style to the caller when it is set.
        /// </summary>
        public static void GetRadioPreset(TemplateItem item, string preset, Action<TemplateItemStyle> setPreset)
        {
            var style = GetPreset(item, preset);
            if (style != null)
            {
                setPreset(style);
            }
        }

        private static TemplateItemStyle GetPreset(TemplateItem item, string preset)
        {
            return item.ItemStyles.SingleOrDefault(t => !t.IsDeleted && t.Preset == preset);
        }
    }
}

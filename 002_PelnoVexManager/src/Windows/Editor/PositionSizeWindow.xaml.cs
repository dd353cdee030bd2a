/*
 * Shows a dialog that edits a template item's position and size presets: absolute positioning,
 * four offsets, width and height. The constructor loads each preset into its checkbox and numeric
 * control through PresetHelper. It also sets the unit labels and the spinner step from the unit
 * type. Save_Click builds a value string from each number and its unit label and hands it to
 * PresetHelper.UpdatePreset under the same key used for loading, together with an enable flag. The
 * four offsets are enabled only while absolute positioning is checked, but width and height depend
 * only on their own checkboxes.
 */
#region usings

using System;
using System.Windows;
using PelnoVex.Manager.Helpers;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using MahApps.Metro.Controls;

#endregion

namespace PelnoVex.Manager.Windows.Editor
{
    public partial class PositionSizeWindow
    {
        #region private member variables

        private readonly TemplateItem _templateItem;

        /// <summary>
        /// A null or any non-pixel unit type is treated as "em".
        /// </summary>
        private readonly int? _unitTypeId;
        private readonly string _unitString;

        #endregion

        public PositionSizeWindow(TemplateItem templateItem, int? unitTypeId)
        {
            InitializeComponent();

            _templateItem = templateItem;
            _unitTypeId = unitTypeId;

            // Get the unit string
            _unitString = _unitTypeId == (int)PelnoVex.Shared.Enums.UnitType.Pixel ? "px" : "em";

            // Load this templateItems stuff
            PresetHelper.GetTextPreset(templateItem, "Position", chkAbsolutePosition, null);
            PresetHelper.GetNumericPreset(templateItem, "Left", chkLeft, numLeft);
            PresetHelper.GetNumericPreset(templateItem, "Top", chkTop, numTop);
            PresetHelper.GetNumericPreset(templateItem, "Right", chkRight, numRight);
            PresetHelper.GetNumericPreset(templateItem, "Bottom", chkBottom, numBottom);
            PresetHelper.GetNumericPreset(templateItem, "Width", chkWidth, numWidth);
            PresetHelper.GetNumericPreset(templateItem, "Height", chkHeight, numHeight);
            // Save_Click reads these labels back as the unit suffix, so every saved value carries
            // this unit.
            txtLeftUnit.Text = txtTopUnit.Text = txtRightUnit.Text = txtBottomUnit.Text = txtWidthUnit.Text = txtHeightUnit.Text = _unitString;
            // Pixels step by whole units, while em steps by 0.1 so fractional sizes can be reached
            // with the arrows.
            numLeft.Interval = numTop.Interval = numRight.Interval = numBottom.Interval = numWidth.Interval = numHeight.Interval = _unitTypeId == (int)PelnoVex.Shared.Enums.UnitType.Pixel ? 1 : .1;
        }

        #region UI Events

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Actual values

                PresetHelper.UpdatePreset(_templateItem, "Position", chkAbsolutePosition.IsChecked == true, "position", "absolute");

                // The value string is ConvertHelper's text for the number followed by the label's
                // unit, so in pixel mode it ends in "px".
                var left = $"{ConvertHelper.ConvertUnitToString(numLeft.Value)}{txtLeftUnit.Text}";
                // The flag needs both checkboxes, so unchecking absolute positioning passes false
                // for all four offsets even when their own boxes stay ticked.
                PresetHelper.UpdatePreset(_templateItem, "Left", chkAbsolutePosition.IsChecked == true && chkLeft.IsChecked == true, "left", left);

                var top = $"{ConvertHelper.ConvertUnitToString(numTop.Value)}{txtTopUnit.Text}";
                PresetHelper.UpdatePreset(_templateItem, "Top", chkAbsolutePosition.IsChecked == true && chkTop.IsChecked == true, "top", top);

                var right = $"{ConvertHelper.ConvertUnitToString(numRight.Value)}{txtRightUnit.Text}";
                PresetHelper.UpdatePreset(_templateItem, "Right", chkAbsolutePosition.IsChecked == true && chkRight.IsChecked == true, "right", right);

                var bottom = $"{ConvertHelper.ConvertUnitToString(numBottom.Value)}{txtBottomUnit.Text}";
                PresetHelper.UpdatePreset(_templateItem, "Bottom", chkAbsolutePosition.IsChecked == true && chkBottom.IsChecked == true, "bottom", bottom);

                var width = $"{ConvertHelper.ConvertUnitToString(numWidth.Value)}{txtWidthUnit.Text}";
                // Width and height ignore the absolute checkbox and use only their own.
                PresetHelper.UpdatePreset(_templateItem, "Width", chkWidth.IsChecked == true, "width", width);

                var height = $"{ConvertHelper.ConvertUnitToString(numHeight.Value)}{txtHeightUnit.Text}";
                PresetHelper.UpdatePreset(_templateItem, "Height", chkHeight.IsChecked == true, "height", height);

                // Reached only after all six updates succeed; an exception is logged and shown,
                // and the dialog stays open.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        #endregion
    }
}

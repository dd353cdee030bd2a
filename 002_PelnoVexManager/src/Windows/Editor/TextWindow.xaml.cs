/*
 * Edits four text presets of a template item, each behind its own checkbox: foreground colour,
 * font size, text alignment and text shadow. The constructor fills the controls from the saved
 * styles through the PresetHelper getters and SetTextShadow. It then sets the three unit labels to
 * px or em. Save checks the colour and font size, then calls UpdatePreset once per preset with its
 * checkbox state, a CSS property name and a value built from the controls and those unit labels.
 * The two colour buttons fill their text boxes from a colour dialog.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;

using PelnoVex.Manager.Helpers;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Repository;

namespace PelnoVex.Manager.Windows.Editor
{
    /// <summary>
    /// Interaction logic for TextWindow.xaml
    /// </summary>
    public partial class TextWindow : MetroWindow
    {
        /// <summary>
        /// Template item parameter
        /// </summary>
        private TemplateItem _templateItem;

        /// <summary>
        /// Unit type id parameter
        /// </summary>
        private int? _unitTypeId;

        /// <summary>
        /// TextWindow class constructor
        /// </summary>
        public TextWindow(TemplateItem templateItem, int? unitTypeId)
        {
            InitializeComponent();
            _templateItem = templateItem;
            _unitTypeId = unitTypeId;

            // Foreground
            PresetHelper.GetTextPreset(_templateItem, "ForegroundColor", chkForeground, txtForeground);

            // Font size
            PresetHelper.GetNumericPreset(_templateItem, "FontSize", chkFontSize, numFontsize);

            // Textalign
            PresetHelper.GetRadioPreset(_templateItem, "TextAlign", (t) =>
            {
                // A saved value other than "right" or "center", for example an empty one, selects
                // left.
                chkTextAlign.IsChecked = true;
                if (t.PropertyValue == "right")
                {
                    rbRight.IsChecked = true;
                }
                else if (t.PropertyValue == "center")
                {
                    rbCenter.IsChecked = true;
                }
                else
                {
                    rbLeft.IsChecked = true;
                }
            });

            // Textshadow
            SetTextShadow();

            // The labels are set after loading, and Save appends these same labels to the numbers.
            // So the unit written is "px" for Pixel and "em" for any other id, including null.
            txtFontSizeUnit.Text = txtTextShadowSizeUnit.Text = txtTextShadowBlurUnit.Text = _unitTypeId == (int)PelnoVex.Shared.Enums.UnitType.Pixel ? "px" : "em";
        }

        /// <summary>
        /// Set text shadow
        /// </summary>
        private void SetTextShadow()
        {
            // With two live TextShadow styles SingleOrDefault throws. An empty saved value is
            // skipped, so those fields keep their XAML defaults.
            TemplateItemStyle itemStyle = _templateItem.ItemStyles.SingleOrDefault(t => t.IsDeleted == false && t.Preset == "TextShadow");
            if (itemStyle != null && !string.IsNullOrEmpty(itemStyle.PropertyValue))
            {
                chkTextShadow.IsChecked = true;
                // Index 1 is skipped because the saved value repeats the size as both horizontal
                // and vertical offset; the format is "size size blur colour", e.g. "2px 2px 4px
                // #000". The colour is the rest of the value, so one with spaces stays whole.
                string[] strValues = itemStyle.PropertyValue.Split(new[] { ' ' }, 4);
                // A saved value with fewer than four parts makes the read of index 3 throw, and
                // the constructor has no catch.
                numTextShadowSize.Value = ConvertHelper.ConvertUnitToDouble(strValues[0]);
                numTextShadowBlur.Value = ConvertHelper.ConvertUnitToDouble(strValues[2]);
                txtTextShadowColor.Text = strValues[3];
            }
        }

        /// <summary>
        /// Save click event handler
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only colour and font size are checked, and only when their boxes are ticked. The
                // text shadow fields are written as they are.
                if (chkForeground.IsChecked == true && string.IsNullOrWhiteSpace(txtForeground.Text))
                {
                    UiHelper.ShowWarning("Enter color, please.", "Warning");
                    return;
                }
                if (chkFontSize.IsChecked == true && !numFontsize.Value.HasValue)
                {
                    UiHelper.ShowWarning("Enter font size, please.", "Warning");
                    return;
                }

                // The colour is trimmed, but the text shadow colour further down is not.
                PresetHelper.UpdatePreset(_templateItem, "ForegroundColor", chkForeground.IsChecked == true, "color", txtForeground.Text.Trim());

                // This is built even when the box is unticked; UpdatePreset receives the flag
                // separately.
                string strValue = ConvertHelper.ConvertUnitToString(numFontsize.Value) + txtFontSizeUnit.Text;
                PresetHelper.UpdatePreset(_templateItem, "FontSize", chkFontSize.IsChecked == true, "font-size", strValue);

                // Right takes priority over center. Anything else, including no radio checked,
                // gives "left", the same default the constructor uses.
                string strTextAlignValue = rbRight.IsChecked == true ? "right" : rbCenter.IsChecked == true ? "center" : "left";
                PresetHelper.UpdatePreset(_templateItem, "TextAlign", chkTextAlign.IsChecked == true, "text-align", strTextAlignValue);

                // The size is written twice so the split in SetTextShadow lines up on read-back.
                // For example, size 2, blur 4 and colour #000 in px give "2px 2px 4px #000".
                string strTextShadowValue = ConvertHelper.ConvertUnitToString(numTextShadowSize.Value) + txtTextShadowSizeUnit.Text + " " + ConvertHelper.ConvertUnitToString(numTextShadowSize.Value) + txtTextShadowSizeUnit.Text + " " + ConvertHelper.ConvertUnitToString(numTextShadowBlur.Value) + txtTextShadowBlurUnit.Text + " " + txtTextShadowColor.Text;
                PresetHelper.UpdatePreset(_templateItem, "TextShadow", chkTextShadow.IsChecked == true, "text-shadow", strTextShadowValue);

                DialogResult = true;
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        /// <summary>
        /// Select foreground button handler
        /// </summary>
        private void SelectForeground_Click(object sender, RoutedEventArgs e)
        {
            // The helper is given the text box, and the chosen colour reaches Save only through
            // that box's text.
            ColorHelper.GetColorFromDialog(txtForeground);
        }

        /// <summary>
        /// Select text shadow button handler
        /// </summary>
        private void SelectTextShadow_Click(object sender, RoutedEventArgs e)
        {
            ColorHelper.GetColorFromDialog(txtTextShadowColor);
        }
    }
}

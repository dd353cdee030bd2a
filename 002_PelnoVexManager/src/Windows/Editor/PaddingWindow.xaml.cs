/*
 * Edits one spacing preset of a template item, chosen by PresetType, as a one-, two- or four-value
 * string in px or em. The constructor finds the item's live style for that preset and splits its
 * value on spaces. It then picks the matching radio button and fills the numeric boxes. The three
 * radio handlers only relabel the fields and show or hide them. Save rebuilds the string from the
 * checked mode, changes the decimal separator to a dot and hands it, with the checkbox state, to
 * PresetHelper.UpdatePreset.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;

using PelnoVex.Manager.Helpers;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Enums;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Repository;

namespace PelnoVex.Manager.Windows.Editor
{
    /// <summary>
    /// Interaction logic for PaddingWindow.xaml
    /// </summary>
    public partial class PaddingWindow : MetroWindow
    {
        /// <summary>
        /// Loaded
        /// </summary>
        private bool _loaded = false;

        /// <summary>
        /// Template item parameter
        /// </summary>
        private TemplateItem _templateItem;

        /// <summary>
        /// Unit type id parameter
        /// </summary>
        private int? _unitTypeId;

        /// <summary>
        /// Preset type
        /// </summary>
        private PresetType _presetType;

        /// <summary>
        /// Unit string
        /// </summary>
        private string _unitString;

        /// <summary>
        /// PaddingWindow class constructor
        /// </summary>
        public PaddingWindow(TemplateItem templateItem, int? unitTypeId, PresetType presetType)
        {
            InitializeComponent();
            // _loaded is set only after InitializeComponent, so any Checked event raised while the
            // controls are being built returns at once. The direct handler calls below then set
            // the layout once every control exists.
            _loaded = true;
            _templateItem = templateItem;
            _unitTypeId = unitTypeId;
            _presetType = presetType;
            // Only UnitType.Pixel gives "px"; any other id, including null, gives "em".
            _unitString = _unitTypeId == (int)PelnoVex.Shared.Enums.UnitType.Pixel ? "px" : "em";
            Title = _presetType.ToString();
            chkSet.Content = _presetType.ToString();

            // At most one live style per preset is expected. With two matches SingleOrDefault
            // throws, and the constructor has no catch, so the exception reaches whoever opened
            // the window.
            TemplateItemStyle itemStyle = _templateItem.ItemStyles.SingleOrDefault(t => t.IsDeleted == false && t.Preset == _presetType.ToString());
            if (itemStyle != null)
            {
                chkSet.IsChecked = true;

                // For example, "4px 8px" splits into two parts, which selects two-value mode with
                // top 4 and right 8. Three parts, or more than four, match no branch, so the
                // radios and fields stay as the XAML set them while chkSet is still checked.
                string[] strValues = itemStyle.PropertyValue.Split(' ');

                if (strValues.Length == 4)
                {
                    rbFourValues.IsChecked = true;
                    // The handler only sets labels and visibility, so running it here as well as
                    // from a Checked event leaves the same layout.
                    rbFourValues_Checked(null, null);
                    numTop.Value = ConvertHelper.ConvertUnitToDouble(strValues[0]);
                    numRight.Value = ConvertHelper.ConvertUnitToDouble(strValues[1]);
                    numBottom.Value = ConvertHelper.ConvertUnitToDouble(strValues[2]);
                    numLeft.Value = ConvertHelper.ConvertUnitToDouble(strValues[3]);
                }
                else if (strValues.Length == 2)
                {
                    rbTwoValues.IsChecked = true;
                    rbTwoValues_Checked(null, null);
                    numTop.Value = ConvertHelper.ConvertUnitToDouble(strValues[0]);
                    numRight.Value = ConvertHelper.ConvertUnitToDouble(strValues[1]);
                }
                else if (strValues.Length == 1)
                {
                    rbOneValue.IsChecked = true;
                    rbOneValue_Checked(null, null);
                    numTop.Value = ConvertHelper.ConvertUnitToDouble(strValues[0]);
                }
            }
            else
            {
                // The handler does nothing unless rbOneValue is already checked, so this only
                // applies the one-value layout when the XAML checks that radio.
                rbOneValue_Checked(null, null);
            }

            txtUnit.Text = _unitString;
        }

        /// <summary>
        /// Save click event handler
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string value = string.Empty;

                // The mode comes from the radios, not from which fields are visible. Hidden fields
                // keep their numbers but are not written. In px, two-value mode with top 1.5 and
                // right 2 gives "1.5px 2px".
                if (rbFourValues.IsChecked == true)
                {
                    value = numTop.Value + _unitString + " " + numRight.Value + _unitString + " " + numBottom.Value + _unitString + " " + numLeft.Value + _unitString;
                }
                else if (rbTwoValues.IsChecked == true)
                {
                    value = numTop.Value + _unitString + " " + numRight.Value + _unitString;
                }
                else
                {
                    value = numTop.Value + _unitString;
                }
                // Numbers are concatenated in the current culture, so under a comma culture 1.5
                // appears as "1,5px". This line turns that into "1.5px", which the constructor's
                // ConvertUnitToDouble reads back on the next open.
                value = value.Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");

                // The value is built even when chkSet is unchecked; UpdatePreset gets the flag and
                // decides what to do with it. The lowercased preset name is passed as the property
                // name.
                PresetHelper.UpdatePreset(_templateItem, _presetType.ToString(), chkSet.IsChecked == true, _presetType.ToString().ToLower(), value);

                DialogResult = true;
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        /// <summary>
        /// One value radio button checked event handler
        /// </summary>
        private void rbOneValue_Checked(object sender, RoutedEventArgs e)
        {
            // This check is false only while InitializeComponent is running, before the
            // constructor sets _loaded.
            if (!_loaded) return;

            if (rbOneValue.IsChecked == true)
            {
                txtTop.Text = "All";

                txtTop.Visibility = Visibility.Visible;
                txtRight.Visibility = Visibility.Hidden;
                txtBottom.Visibility = Visibility.Hidden;
                txtLeft.Visibility = Visibility.Hidden;

                numTop.Visibility = Visibility.Visible;
                numRight.Visibility = Visibility.Hidden;
                numBottom.Visibility = Visibility.Hidden;
                numLeft.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Two values radio button checked event handler
        /// </summary>
        private void rbTwoValues_Checked(object sender, RoutedEventArgs e)
        {
            if (!_loaded) return;

            if (rbTwoValues.IsChecked == true)
            {
                txtTop.Text = "Top + Bottom";
                txtRight.Text = "Right + Left";

                txtTop.Visibility = Visibility.Visible;
                txtRight.Visibility = Visibility.Visible;
                txtBottom.Visibility = Visibility.Hidden;
                txtLeft.Visibility = Visibility.Hidden;

                numTop.Visibility = Visibility.Visible;
                numRight.Visibility = Visibility.Visible;
                numBottom.Visibility = Visibility.Hidden;
                numLeft.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Four values radio button checked event handler
        /// </summary>
        private void rbFourValues_Checked(object sender, RoutedEventArgs e)
        {
            if (!_loaded) return;

            if (rbFourValues.IsChecked == true)
            {
                txtTop.Text = "Top";
                txtRight.Text = "Right";
                txtBottom.Text = "Bottom";
                txtLeft.Text = "Left";

                txtTop.Visibility = Visibility.Visible;
                txtRight.Visibility = Visibility.Visible;
                txtBottom.Visibility = Visibility.Visible;
                txtLeft.Visibility = Visibility.Visible;

                numTop.Visibility = Visibility.Visible;
                numRight.Visibility = Visibility.Visible;
                numBottom.Visibility = Visibility.Visible;
                numLeft.Visibility = Visibility.Visible;
            }
        }
    }
}

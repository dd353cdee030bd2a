/*
 * Edits an item's border, corner radius and horizontal skew, each stored as its own style preset.
 * The constructor picks the unit suffix and loads any existing non-deleted presets into the
 * controls. Save_Click rebuilds all three values from the controls and passes each one to
 * PresetHelper.UpdatePreset together with its checkbox state.
 */
using System;
using System.Linq;
using System.Windows;
using MahApps.Metro.Controls;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using PelnoVex.Manager.Helpers;

namespace PelnoVex.Manager.Windows.Editor
{
	public partial class BorderWindow : MetroWindow
	{
		private TemplateItem _templateItem;
		private int? _unitTypeId;
		private string _unitString;


		public BorderWindow(TemplateItem templateItem, int? unitTypeId)
		{
			InitializeComponent();
			_templateItem = templateItem;
			_unitTypeId = unitTypeId;
			// A null unit type, or any type other than Pixel, gives "em"; the same suffix is shown
			// beside both inputs and added to the values on save.
			_unitString = _unitTypeId == (int)PelnoVex.Shared.Enums.UnitType.Pixel ? "px" : "em";

			SetBorder();
			SetTransform();

			txtWidthUnit.Text = txtRadiusUnit.Text = _unitString;
		}
		private void SetBorder()
		{
			// The border preset is read as "width style colour", so values[0] is the width and
			// values[2] the colour, e.g. "2px solid #FF0000"; the colour is the rest of the value.
			var borderStyle = _templateItem.ItemStyles.SingleOrDefault(t => !t.IsDeleted && t.Preset == "Border");
			if (borderStyle != null)
			{
				chkBorder.IsChecked = true;
				var values = borderStyle.PropertyValue.Split(new[] { ' ' }, 3);
				txtColor.Text = values[2];
				numWidth.Value = values[0].ConvertUnitToDouble();
			}

			// The radius is loaded whether or not a border is set.
			var radiusStyle = _templateItem.ItemStyles.SingleOrDefault(t => !t.IsDeleted && t.Preset == "BorderRadius");
			if (radiusStyle != null)
			{
				chkRadius.IsChecked = true;
				numRadius.Value = radiusStyle.PropertyValue.ConvertUnitToDouble();
			}
		}
		private void SetTransform()
		{
			var transformStyle = _templateItem.ItemStyles.SingleOrDefault(t => !t.IsDeleted && t.Preset == "Transform");
			if (transformStyle != null)
			{
				chkSkew.IsChecked = true;
				// Stripping both wrappers from "skewX(15deg)" leaves "15". Text that is not a
				// whole number makes Convert.ToInt32 throw, and the constructor does not catch it.
				numSkew.Value = Convert.ToInt32(transformStyle.PropertyValue.Replace("skewX(", string.Empty).Replace("deg)", string.Empty));
			}
		}
		private void Save_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The width text, then "px solid " (with px units), then the colour is the same
				// order SetBorder splits.
				PresetHelper.UpdatePreset(_templateItem, "Border", chkBorder.IsChecked == true, "border",
					numWidth.Value.ConvertUnitToString() + _unitString + " solid " + txtColor.Text);
				PresetHelper.UpdatePreset(_templateItem, "BorderRadius", chkRadius.IsChecked== true, "border-radius",
					numRadius.Value.ConvertUnitToString() + _unitString);
				PresetHelper.UpdatePreset(_templateItem, "Transform", chkSkew.IsChecked == true, "transform",
					string.Format("skewX({0}deg)", Convert.ToInt32(numSkew.Value)));

				DialogResult = true;
			}
			catch (Exception ex)
			{
				LogHelper.LogException(ex);
				UiHelper.ShowException(ex);
			}
		}
		private void SelectBackground_Click(object sender, RoutedEventArgs e)
		{
			ColorHelper.GetColorFromDialog(txtColor);
		}

	}

}

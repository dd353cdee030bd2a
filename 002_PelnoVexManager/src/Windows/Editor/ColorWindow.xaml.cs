using System;
using System.IO;
using System.Linq;
using System.Windows;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using PelnoVex.Manager.Helpers;

namespace PelnoVex.Manager.Windows.Editor
{
	public partial class ColorWindow : MetroWindow
	{
        private TemplateItem _templateItem;

        public ColorWindow(TemplateItem templateItem)
		{
			InitializeComponent();
            _templateItem = templateItem;

            SetBackgroundColor();
        }
		private void SetBackgroundColor()
        {
            var backgroundColorStyle = _templateItem.ItemStyles.SingleOrDefault(t => !t.IsDeleted && t.Preset == "BackgroundColor");
			// A solid preset is used only if its value contains "rgba". When several kinds are
			// stored, this solid, gradient, image order decides which radio button ends up
			// checked.
			if (backgroundColorStyle != null && backgroundColorStyle.PropertyValue.Contains("rgba"))
			{
				//it is solid color
				chkBackground.IsChecked = true;
				rbSolidColor.IsChecked = true;

				var color = backgroundColorStyle.PropertyValue.GetRgbaValues();

				txtBackground.Text = ColorHelper.RgbToHtml(color[0], color[1], color[2]);

				// The fourth rgba component is the alpha, shown as a percentage, so an alpha of
				// 0.5 shows as 50.
				numSolidOpacity.Value = color[3].ConvertStringToDouble() * 100;
			}
			else
			{

				var backgroundGradientStyle = _templateItem.ItemStyles.SingleOrDefault(t => !t.IsDeleted && t.Preset == "BackgroundGradient");
				if (backgroundGradientStyle != null && backgroundGradientStyle.PropertyValue.Contains("linear-gradient") && backgroundGradientStyle.PropertyValue.Contains("rgba"))
				{
					//it is linear gradient 
					chkBackground.IsChecked = true;
					// Traced on linear-gradient(90deg,rgba(0,0,0,0),rgba(0,0,0,0.9)): the trimmed
					// text is 90deg,rgba(0,0,0,0),rgba(0,0,0,0.9), and angleText is 90deg.
					// startText runs from the first rgba through the first closing bracket, giving
					// rgba(0,0,0,0). endText runs from the last rgba to the end, giving
					// rgba(0,0,0,0.9).
					rbLinearGradient.IsChecked = true;

					// remove linear-gradient
					var values = backgroundGradientStyle.PropertyValue.Replace("linear-gradient(", string.Empty); 
					// remove last )
					values = values.Remove(values.Length - 1);

					// get angle
					var angleText = values.Split(',')[0];

					// start and end colors
					var startText = values.Substring(values.IndexOf("rgba"), values.IndexOf(")") - values.IndexOf("rgba") + 1);
					var endText = values.Substring(values.LastIndexOf("rgba"), values.Length - values.LastIndexOf("rgba"));

					var startColor = startText.GetRgbaValues();
					var endColor = endText.GetRgbaValues();

					txtStartColor.Text = ColorHelper.RgbToHtml(startColor[0], startColor[1], startColor[2]);
					txtEndColor.Text = ColorHelper.RgbToHtml(endColor[0], endColor[1], endColor[2]);

					// Only the start colour's alpha is read back, because Save_Click writes one
					// shared opacity into both colours.
					numGradientOpacity.Value = startColor[3].ConvertStringToDouble() * 100;

					numAngle.Value = Convert.ToInt32(angleText.Replace("deg", string.Empty));
				}
				else
				{
					var backgroundImageStyle = _templateItem.ItemStyles.SingleOrDefault(t => !t.IsDeleted && t.Preset == "BackgroundImage");
					if (backgroundImageStyle != null)
					{
						//it is image
						chkBackground.IsChecked = true;
						rbImage.IsChecked = true;

						txtImage.Text = backgroundImageStyle.PropertyValue;
					}
				}
			}
		}
	
		private void Save_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// color
				if (rbSolidColor.IsChecked == true && string.IsNullOrWhiteSpace(txtBackground.Text))
				{
					// Each check applies only to the selected kind and returns before any preset
					// is updated, which leaves the window open for correction.
					UiHelper.ShowWarning("Enter background color, please.", "Warning");
					return;
				}
				if (rbLinearGradient.IsChecked == true && (string.IsNullOrWhiteSpace(txtStartColor.Text) || string.IsNullOrWhiteSpace(txtEndColor.Text)))
				{
					UiHelper.ShowWarning("Enter background gradient colors, please.", "Warning");
					return;
				}
				if (rbImage.IsChecked == true && string.IsNullOrWhiteSpace(txtImage.Text))
				{
					UiHelper.ShowWarning("Select background image, please.", "Warning");
					return;
				}

				//	Background(solid color)
				var color = ColorHelper.HtmlToColor(txtBackground.Text.Trim());
				// The solid value is built even when another kind is selected, because its preset
				// is passed to UpdatePreset either way, with the flag false in that case.
				var property = string.Format("rgba({0},{1},{2},{3})", color.R, color.G, color.B, ConvertHelper.GetOpacityString(Convert.ToInt32(numSolidOpacity.Value)));

				PresetHelper.UpdatePreset(_templateItem, "BackgroundColor", chkBackground.IsChecked == true && rbSolidColor.IsChecked == true, "background-color", property);

				//	Background(linear image)
				//	linear-gradient(90deg, rgba(0,0,0,0), rgba(0, 0, 0, 0.9)) 
				var startColor = ColorHelper.HtmlToColor(txtStartColor.Text.Trim());
				var endColor = ColorHelper.HtmlToColor(txtEndColor.Text.Trim());

				var startColorText = string.Format("rgba({0},{1},{2},{3})", startColor.R, startColor.G, startColor.B, ConvertHelper.GetOpacityString(Convert.ToInt32(numGradientOpacity.Value)));
				var endColorText = string.Format("rgba({0},{1},{2},{3})", endColor.R, endColor.G, endColor.B, ConvertHelper.GetOpacityString(Convert.ToInt32(numGradientOpacity.Value)));

				// if numAngle.Value is null then we don't set angle.
				var gradient = "linear-gradient(" + (numAngle.Value.HasValue ? string.Format("{0}deg,", numAngle.Value) : string.Empty) + startColorText + "," + endColorText + ")";

				// With an angle of 90 this gives linear-gradient(90deg,rgba(...),rgba(...)), which
				// puts the angle before the first comma where SetBackgroundColor looks for it.
				PresetHelper.UpdatePreset(_templateItem, "BackgroundGradient", chkBackground.IsChecked == true && rbLinearGradient.IsChecked == true, "background", gradient);

				// Background(image)
				PresetHelper.UpdatePreset(_templateItem, "BackgroundImage", chkBackground.IsChecked == true && rbImage.IsChecked == true, "background-image", txtImage.Text);
				// Size and repeat use the same flag as BackgroundImage, so these three presets are
				// always passed with one shared state.
				PresetHelper.UpdatePreset(_templateItem, "BackgroundSize", chkBackground.IsChecked == true && rbImage.IsChecked == true, "background-size", "cover");
				PresetHelper.UpdatePreset(_templateItem, "BackgroundRepeat", chkBackground.IsChecked == true && rbImage.IsChecked == true, "background-repeat", "no-repeat");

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
			ColorHelper.GetColorFromDialog(txtBackground);
		}
		private void SelectStartColor_Click(object sender, RoutedEventArgs e)
		{
			ColorHelper.GetColorFromDialog(txtStartColor);
		}
		private void SelectEndColor_Click(object sender, RoutedEventArgs e)
		{
			ColorHelper.GetColorFromDialog(txtEndColor);
		}
		private void SelectBackgroundImage_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				OpenFileDialog dialog = new OpenFileDialog();
				if (dialog.ShowDialog() == true)
				{
					// With an application folder of C:\App\, a file C:\App\Images\logo.png becomes
					// "\logo.png" and then "logo.png". A file outside that Images folder keeps its
					// full path.
					var imagePath = dialog.FileName.Replace(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images"), string.Empty);
					if (imagePath.StartsWith("\\"))
					{
						imagePath = imagePath.Substring(1);
					}
					txtImage.Text = imagePath;
				}
			}
			catch (Exception ex)
			{
				LogHelper.LogException(ex);
				UiHelper.ShowException(ex);
			}
		}
	}
}

using System;
using System.Drawing;
using System.Windows.Forms;

namespace PelnoVex.Manager.Helpers
{
    /// <summary>
    /// Colours as the editor windows write them: HTML "#RRGGBB" text.
    /// </summary>
    public static class ColorHelper
    {
        /// <summary>
        /// Lets the user pick a colour and writes it into the text box; a cancelled dialog leaves
        /// the text as it was.
        /// </summary>
        public static void GetColorFromDialog(System.Windows.Controls.TextBox textBox)
        {
            using (var dialog = new ColorDialog())
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    textBox.Text = ColorTranslator.ToHtml(Color.FromArgb(dialog.Color.R, dialog.Color.G, dialog.Color.B));
                }
            }
        }

        /// <summary>
        /// Takes the red, green and blue numbers as text, spaces allowed, e.g. "255", " 0", "0"
        /// gives "#FF0000".
        /// </summary>
        public static string RgbToHtml(string red, string green, string blue)
        {
            return ColorTranslator.ToHtml(Color.FromArgb(Convert.ToByte(red), Convert.ToByte(green), Convert.ToByte(blue)));
        }

        /// <summary>
        /// Reads "#RRGGBB" or a colour name; empty text gives black (all parts 0).
        /// </summary>
        public static Color HtmlToColor(string html)
        {
            return ColorTranslator.FromHtml(html);
        }
    }
}

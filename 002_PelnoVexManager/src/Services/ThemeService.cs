using MahApps.Metro;
using PelnoVex.Shared.Infrastructure;
using PelnoVex.Shared.Repository;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace PelnoVex.Manager.Services
{
    /// <summary>
    /// The base theme ("BaseLight" or "BaseDark") and the accent colour are kept in the system
    /// parameters AppTheme and AppColor and applied to the whole application.
    /// </summary>
    public class ThemeService
    {
        private readonly SystemRepository systemRepository = new SystemRepository();

        /// <summary>
        /// Applies the stored theme and colour; called once at start, before the main window opens.
        /// </summary>
        public void SetThemeAndColor()
        {
            ThemeManager.ChangeAppStyle(Application.Current, GetValue("AppColor"), GetValue("AppTheme"));
        }

        public (bool light, bool dark) GetSelectedTheme()
        {
            var theme = GetValue("AppTheme");
            return (theme == "BaseLight", theme == "BaseDark");
        }

        public (List<string> colors, string selectedColor) GetSelectedColor()
        {
            return (ThemeManager.Accents.ToList(), GetValue("AppColor"));
        }

        /// <summary>
        /// Applies the base theme now and keeps the current accent; nothing is stored.
        /// </summary>
        public void UpdateTheme(string baseTheme)
        {
            ThemeManager.ChangeAppStyle(Application.Current, ThemeManager.Accent ?? GetValue("AppColor"), baseTheme);
        }

        /// <summary>
        /// Applies the accent now and keeps the current base theme; nothing is stored.
        /// </summary>
        public void UpdateColor(string color)
        {
            ThemeManager.ChangeAppStyle(Application.Current, color, ThemeManager.AppTheme ?? GetValue("AppTheme"));
        }

        public void UpdateSystemParameter(string name, string value)
        {
            var parameter = systemRepository.GetSystemParameter(name);
            parameter.ObjectState = ObjectState.Modified;
            parameter.Value = value;

            systemRepository.SaveSystemParameter(parameter);
        }

        private string GetValue(string name)
        {
            return systemRepository.GetSystemParameter(name).Value;
        }
    }
}

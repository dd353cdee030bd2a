/*
 * Provides a display version string and a build date taken from the executing assembly's file
 * version.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace PelnoVex.Shared.Helpers
{
    public static class VersionHelper
    {
        public static string Version
        {
            get => $"PelnoVex {VERSION}";
        }

        private const string VERSION = "1.3.0";

        public static string GetVersionDate()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            DateTime buildDate = new DateTime(2000, 1, 1);
            // The build part of the file version counts days after the fixed base date, so a build
            // part of 10 yields the date ten days later.
            buildDate = buildDate.AddDays(fileVersionInfo.FileBuildPart);
            return buildDate.ToString("dd.MM.yyyy");
        }
    }
}

/*
 * Writes generated HTML to disk and resolves the asset paths it refers to. Test files go to the
 * Temp folder. Upload writes the same HTML to every channel returned by
 * SystemRepository.GetChannels(true), and UploadCheck reports which of those channels already hold
 * a file of that name. The font, script and image path methods all go through GetPath, which
 * chooses a relative, channel-based or application-based location by PathType.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Enums;
using PelnoVex.Shared.Repository;

namespace PelnoVex.Shared.Helpers
{
    public static class FileHelper
    {
        /// <summary>
        /// These folder names are relative, so they resolve against the process working directory;
        /// File.WriteAllText throws if the folder does not exist.
        /// </summary>
        public const string TempDirectory = "Temp";
        public const string ImagesDirectory = "Images";
        public const string FontsDirectory = "Fonts";
        public const string ScriptsDirectory = "Scripts";
        public const string ExportsDirectory = "Exports";
        public const string LicensingDirectory = "Licensing";

        public static void CreateAndOpenTestFile(string htmlDocumentString)
        {
            // A fresh GUID name keeps repeated test renders from overwriting each other.
            var fileName = $"{Guid.NewGuid()}.html";
            var filePath = Path.Combine(TempDirectory, fileName);

            File.WriteAllText(filePath, htmlDocumentString);
            // UseShellExecute makes the operating system open the .html file with its default
            // handler instead of starting it as a program.
            Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true });
        }

        public static string CreateTestFile(string htmlDocumentString)
        {
            var fileName = $"{Guid.NewGuid()}.html";
            var filePath = Path.Combine(TempDirectory, fileName);

            File.WriteAllText(filePath, htmlDocumentString);

            return filePath;
        }

        /// <summary>
        /// Checks the same channel folders and file names that Upload writes to. The result lists
        /// the channels whose file Upload would overwrite, and an empty list means none exist yet.
        /// </summary>
        public static List<ChannelConfig> UploadCheck(Template template)
        {
            var existingChannels = new List<ChannelConfig>();

            var systemRepository = new SystemRepository();
            var channels = systemRepository.GetChannels(true);
            foreach (var channel in channels)
            {
                var filePath = Path.Combine(channel.TemplatesFolderPath, $"{template.FileName}.html");
                if (File.Exists(filePath))
                {
                    existingChannels.Add(channel);
                }
            }

            return existingChannels;
        }

        public static void Upload(Template template, string htmlDocumentString)
        {
            var systemRepository = new SystemRepository();
            var channels = systemRepository.GetChannels(true);
            foreach (var channel in channels)
            {
                var filePath = Path.Combine(channel.TemplatesFolderPath, $"{template.FileName}.html");
                // WriteAllText replaces any existing file without asking.
                File.WriteAllText(filePath, htmlDocumentString);
            }
        }

        public static string GetPreviewBackground()
        {
            // From a page in a sibling folder such as Temp, this relative URL reaches the Images
            // folder.
            return "../Images/bg.jpg";
        }

        public static string GetFontPath(Template template, PathType pathType, ChannelConfig channel = null)
        {
            return GetPath(template.Font.FilePath, FontsDirectory, pathType, channel);
        }

        public static string GetScriptPath(string scriptPath, PathType pathType, ChannelConfig channel = null)
        {
            return GetPath(scriptPath, ScriptsDirectory, pathType, channel);
        }

        public static string GetImagePath(string imagePath, PathType pathType, ChannelConfig channel = null)
        {
            return GetPath(imagePath, ImagesDirectory, pathType, channel);
        }

        private static string GetPath(string filePath, string directory, PathType pathType, ChannelConfig channel = null)
        {
            var fullPath = string.Empty;

            // A rooted path is used as given, whatever pathType or channel is passed.
            if (Path.IsPathRooted(filePath))
            {
                fullPath = filePath;
            }
            else
            {
                if (pathType == PathType.LocalRelative)
                {
                    // Returned early as a forward-slash relative URL, so it skips the Uri
                    // conversion at the end; "logo.png" gives "../Images/logo.png".
                    return "../" + directory + "/" + filePath;
                }
                
                // For ServerAbsolute, the channel's server path wins over its local templates
                // folder. A null channel, empty paths or any other path type fall through to the
                // application directory.
                if (pathType == PathType.ServerAbsolute && !string.IsNullOrEmpty(channel?.TemplatesFolderServerPath))
                {
                    fullPath = Path.Combine(channel.TemplatesFolderServerPath, directory, filePath);
                }
                else if (pathType == PathType.ServerAbsolute && !string.IsNullOrEmpty(channel?.TemplatesFolderPath))
                {
                    fullPath = Path.Combine(channel.TemplatesFolderPath, directory, filePath);
                }
                else
                {
                    // Finds the folder of the entry assembly from its file URI, so assets resolve
                    // next to the running program.
                    var uri = new Uri(Assembly.GetEntryAssembly().GetName().CodeBase);
                    var applicationDirectory = new FileInfo(uri.LocalPath).Directory.FullName;
                    fullPath = Path.Combine(applicationDirectory, directory, filePath);
                }
            }

            // Returns the path part of a file URI. Backslashes become forward slashes and
            // characters such as spaces are escaped, so "my logo.png" ends up as "my%20logo.png".
            return new Uri(fullPath).AbsolutePath;
        }
    }
}

/*
 * Checks FileHelper's upload into channel template folders and how it builds image, font and
 * script paths. The upload test first deactivates every channel already in the shared database. It
 * then adds three channels with fresh temp folders, two of them active, so only its own folders
 * can receive files. UploadCheck should report the channels whose folder already holds the
 * template's HTML file. The path test needs no database rows and uses unsaved Template and
 * ChannelConfig objects.
 */
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Enums;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Infrastructure;
using PelnoVex.Shared.Repository;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace PelnoVex.Tests
{
    [Collection("Database"), Trait("Category", "SQLite")]
    public class FileHelperTests
    {
        [Fact]
        public void Upload_writes_into_each_active_channel_folder_and_UploadCheck_finds_it_there()
        {
            var systemRepository = new SystemRepository();
            // Channels saved by earlier tests in the shared database would otherwise also receive
            // files and show up in UploadCheck.
            foreach (var channel in systemRepository.GetChannels(true))
            {
                channel.ObjectState = ObjectState.Modified;
                channel.IsActive = false;
                systemRepository.SaveChannel(channel);
            }
            var folders = Enumerable.Range(0, 3).Select(t => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName).ToArray();
            for (var i = 0; i < 3; i++)
            {
                // i < 2 makes channels 0 and 1 active; channel 2 is inactive and must get no file.
                systemRepository.SaveChannel(new ChannelConfig { ObjectState = ObjectState.Added, Name = $"Channel {i}", IsActive = i < 2, ServerAdress = "127.0.0.1", ServerPort = 5250, ServerChannel = i + 1, TemplatesFolderPath = folders[i] });
            }
            var template = new Template { FileName = "lower-third" };

            // Before any upload, no channel folder holds the file yet.
            Assert.Empty(FileHelper.UploadCheck(template));
            FileHelper.Upload(template, "<html></html>");

            // The file is named after FileName with ".html" added, e.g. "lower-third.html".
            Assert.Equal("<html></html>", File.ReadAllText(Path.Combine(folders[0], "lower-third.html")));
            Assert.Equal("<html></html>", File.ReadAllText(Path.Combine(folders[1], "lower-third.html")));
            Assert.False(File.Exists(Path.Combine(folders[2], "lower-third.html")));
            Assert.Equal(new[] { "Channel 0", "Channel 1" }, FileHelper.UploadCheck(template).Select(t => t.Name).OrderBy(t => t));
        }

        [Fact]
        public void CreateTestFile_writes_the_document_into_the_temp_folder()
        {
            // CreateTestFile is given an existing TempDirectory.
            Directory.CreateDirectory(FileHelper.TempDirectory);

            var path = FileHelper.CreateTestFile("<html></html>");

            Assert.Equal(FileHelper.TempDirectory, Path.GetDirectoryName(path));
            Assert.EndsWith(".html", path);
            Assert.Equal("<html></html>", File.ReadAllText(path));
        }

        [Fact]
        public void Paths_are_relative_for_preview_and_under_the_channel_or_program_folder_for_playout()
        {
            var template = new Template { Font = new Font { FilePath = "club.ttf" } };
            var serverChannel = new ChannelConfig { TemplatesFolderPath = "/srv/local", TemplatesFolderServerPath = "/srv/caspar" };
            var localChannel = new ChannelConfig { TemplatesFolderPath = "/srv/local" };

            // LocalRelative ignores the channel and yields "../Images/…".
            Assert.Equal("../Images/logo.png", FileHelper.GetImagePath("logo.png", PathType.LocalRelative, serverChannel));
            Assert.Equal("../Fonts/club.ttf", FileHelper.GetFontPath(template, PathType.LocalRelative));
            // ServerAbsolute uses TemplatesFolderServerPath when set; otherwise it uses
            // TemplatesFolderPath.
            Assert.Equal("/srv/caspar/Fonts/club.ttf", FileHelper.GetFontPath(template, PathType.ServerAbsolute, serverChannel));
            Assert.Equal("/srv/local/Scripts/jquery.min.js", FileHelper.GetScriptPath("jquery.min.js", PathType.ServerAbsolute, localChannel));
            // With no channel, ServerAbsolute falls back to the program's base directory, written
            // as a URI path.
            Assert.Equal(new Uri(Path.Combine(AppContext.BaseDirectory, "Images", "logo.png")).AbsolutePath, FileHelper.GetImagePath("logo.png", PathType.ServerAbsolute));
            // A path that already starts at the root is returned unchanged.
            Assert.Equal("/media/logo.png", FileHelper.GetImagePath("/media/logo.png", PathType.LocalRelative, localChannel));
        }
    }
}

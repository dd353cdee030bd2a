/*
 * Exports a template to a JSON file, deletes the template and its font, and imports the file
 * twice. It then checks that the template, one font, its modules, items, styles and animations are
 * back under their old IDs. The export is expected to open the Exports folder through xdg-open. A
 * shell script placed first on PATH stands in for that opener and records the folder it receives,
 * which the end of the test polls for. The SetUnixFileMode call and the sh script make this test
 * Unix-only.
 */
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Infrastructure;
using PelnoVex.Shared.Repository;
using PelnoVex.Shared.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace PelnoVex.Tests
{
    [Collection("Database"), Trait("Category", "SQLite")]
    public class ImportExportServiceTests
    {
        [Fact]
        public void Exported_template_imports_into_a_database_without_its_font_and_again_in_place()
        {
            // The desktop's opener (xdg-open) is not here: one that notes the folder it is given.
            var bin = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            // The argument goes to "note" and is then renamed to "opened", so the polling loop
            // never reads a half-written file.
            File.WriteAllText(Path.Combine(bin, "xdg-open"), $"#!/bin/sh\necho \"$1\" > {bin}/note && mv {bin}/note {bin}/opened\n");
            // The script must be executable, or the process start that opens the folder fails.
            File.SetUnixFileMode(Path.Combine(bin, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserExecute);
            // Prepending puts this script ahead of any real xdg-open on PATH.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
            // Exports is created relative to the working directory, where the export writes and
            // the import reads.
            Directory.CreateDirectory("Exports");
            var editorRepository = new EditorRepository();
            var systemRepository = new SystemRepository();
            var service = new ImportExportService();
            // The HtmlDocumentTests helpers give the title animations 1 and 2, a 5000 ms duration
            // and the font file "club.ttf".
            var font = HtmlDocumentTests.SaveFont();
            var root = HtmlDocumentTests.Item(null);
            var title = HtmlDocumentTests.Item(root, "Title", 1, "Home", 1, 2);
            title.ItemStyles.Add(new TemplateItemStyle { ObjectState = ObjectState.Added, ID = Guid.NewGuid().ToString(), TemplateItemId = title.ID, PropertyName = "color", PropertyValue = "red", Preset = "ForegroundColor" });
            var template = HtmlDocumentTests.SaveTemplate(font, root, title);
            editorRepository.SaveTemplateModules(template.ID, new List<int> { 1, 5 });

            service.ExportTemplateToFile(template.ID);
            editorRepository.DeleteTemplate(template.ID);
            // Deleting the font as well means the import must recreate it from the exported data.
            font.ObjectState = ObjectState.Deleted;
            systemRepository.SaveFont(font);
            service.ImportTemplateFromFile(Path.Combine("Exports", $"{template.Name}.json"));
            // The second import finds the template already there and must update it in place
            // without adding a second font.
            service.ImportTemplateFromFile(Path.Combine("Exports", $"{template.Name}.json"));

            var imported = editorRepository.GetTemplate(template.ID);
            Assert.Equal((template.Name, template.FileName, 5000), (imported.Name, imported.FileName, imported.Duration));
            Assert.Equal((font.Name, "club.ttf", true), (imported.Font.Name, imported.Font.FilePath, imported.Font.IsActive));
            Assert.Single(editorRepository.GetFonts(), t => t.Name == font.Name);
            Assert.Equal(new[] { 1, 5 }, imported.Modules.Select(t => t.ID).OrderBy(t => t));
            var items = editorRepository.GetTemplateItems(template.ID);
            // Items come back under their exported IDs, in the order root, title.
            Assert.Equal(new[] { root.ID, title.ID }, items.Select(t => t.ID));
            Assert.Equal((root.ID, "Title", "Home"), (items[1].ParentId, items[1].FieldName, items[1].TemplateText));
            Assert.Equal(new[] { 1, 2 }, items[1].ItemAnimations.Select(t => t.AnimationId).OrderBy(t => t));
            Assert.Equal(("color", "red"), (items[1].ItemStyles.Single().PropertyName, items[1].ItemStyles.Single().PropertyValue));
            // The opener runs as a separate process, so the loop waits up to 50 × 100 ms = 5 s for
            // its note.
            for (var i = 0; i < 50 && !File.Exists(Path.Combine(bin, "opened")); i++)
            {
                Thread.Sleep(100);
            }
            // The folder passed on is the absolute Exports path under the program's base
            // directory.
            Assert.Equal(Path.Combine(AppContext.BaseDirectory, "Exports"), File.ReadAllText(Path.Combine(bin, "opened")).Trim());
        }
    }
}

/*
 * Tests EditorRepository against the SQLite database that the Database collection fixture creates.
 * The tests in that collection run one after another and share its rows. NewTemplate saves a font,
 * a template, a parent and a child item, a style, an animation and a module list. The tests then
 * reload these rows, or copy or delete them, and check what comes back. GUIDs in every name and ID
 * keep tests from seeing one another's rows, so assertions look up their own template instead of
 * counting the whole table, except for the fixed lookup rows.
 */
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Infrastructure;
using PelnoVex.Shared.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace PelnoVex.Tests
{
    [Collection("Database"), Trait("Category", "SQLite")]
    public class EditorRepositoryTests
    {
        private readonly EditorRepository repository = new EditorRepository();

        /// <summary>
        /// Saves a template with a parent item, a child item, a style and an animation, the way
        /// ImportExportService imports one.
        /// </summary>
        private Template NewTemplate(params int[] moduleIds)
        {
            // The font is saved first because the template needs its ID; the GUID in the name
            // keeps fonts from earlier tests distinct.
            var font = new SystemRepository().SaveFont(new Font { ObjectState = ObjectState.Added, Name = "Font " + Guid.NewGuid(), HtmlValue = "Arial", IsActive = true });
            var name = "Template " + Guid.NewGuid();
            // IDs are GUID strings chosen by the caller, and Name and FileName share one value,
            // which the name checks below rely on.
            var template = new Template { ObjectState = ObjectState.Added, ID = Guid.NewGuid().ToString(), Name = name, FileName = name, FontId = font.ID, IsActive = true, Duration = 3000 };
            repository.SaveTemplate(template);

            // The parent is saved before the child so the child's ParentId refers to a stored
            // item. Orders 0 and 1 give the item order that the tests index as items[0] and
            // items[1].
            var parent = new TemplateItem { ObjectState = ObjectState.Added, ID = Guid.NewGuid().ToString(), TemplateId = template.ID, Order = 0, Name = "Box", DirectionId = 3 };
            repository.SaveTemplateItem(parent);
            var child = new TemplateItem { ObjectState = ObjectState.Added, ID = Guid.NewGuid().ToString(), TemplateId = template.ID, ParentId = parent.ID, Order = 1, Name = "Title", FieldName = "title", FieldTypeId = 1 };
            repository.SaveTemplateItem(child);
            repository.SaveTemplateItemStyle(new TemplateItemStyle { ObjectState = ObjectState.Added, ID = Guid.NewGuid().ToString(), TemplateItemId = child.ID, PropertyName = "color", PropertyValue = "red" });
            // Style and animation hang off the child item, so the copy and delete tests find them
            // at items[1].
            repository.SaveTemplateItemAnimation(new TemplateItemAnimation { ObjectState = ObjectState.Added, ID = Guid.NewGuid().ToString(), TemplateItemId = child.ID, PhaseId = 1, AnimationId = 1, Duration = 500 });
            // Modules are stored separately, by template ID and a list of module IDs; an empty
            // list gives a template with no modules.
            repository.SaveTemplateModules(template.ID, moduleIds.ToList());
            return template;
        }

        [Fact]
        public void Lookups_hold_the_fixed_rows()
        {
            // These counts and IDs are the lookup rows seeded by the fixture's UpdateData; only
            // directions 3 and 4 are reverse.
            Assert.Equal(9, repository.GetAnimations().Count);
            Assert.Equal(new[] { 3, 4 }, repository.GetDirections().Where(t => t.IsReverse).Select(t => t.ID).OrderBy(t => t));
            Assert.Equal(new[] { 1, 2, 3, 4 }, repository.GetFieldTypes().Select(t => t.ID).OrderBy(t => t));
            Assert.Equal(2, repository.GetPhases().Count);
            Assert.Equal(5, repository.GetModules().Count);
            Assert.Equal(2, repository.GetUnitTypes().Count);
        }

        [Fact]
        public void Template_is_saved_with_modules_and_they_are_replaced()
        {
            var template = NewTemplate(1, 3);

            var loaded = repository.GetTemplate(template.ID);
            Assert.Equal(new[] { 1, 3 }, loaded.Modules.Select(t => t.ID).OrderBy(t => t));
            Assert.NotNull(loaded.Font);
            Assert.Contains(repository.GetTemplates(true, 3), t => t.ID == template.ID);

            // Saving {2} must replace {1, 3}, not add to them: the template drops out of the
            // module 3 list.
            repository.SaveTemplateModules(template.ID, new List<int> { 2 });
            Assert.DoesNotContain(repository.GetTemplates(true, 3), t => t.ID == template.ID);
            Assert.Contains(repository.GetTemplates(false, 2), t => t.ID == template.ID);
        }

        [Fact]
        public void Name_and_file_name_checks_skip_the_template_itself()
        {
            var template = NewTemplate();

            // A check returns true when the name is taken. The template overload skips the row
            // with the same ID, so false; the string overloads match any row, so true.
            Assert.False(repository.CheckTemplateName(template));
            Assert.False(repository.CheckTemplateFileName(template));
            Assert.True(repository.CheckTemplateName(template.Name));
            Assert.True(repository.CheckTemplateFileName(template.FileName));
            // Same Name under a new ID counts as taken; the FileName "other" is not in use, so it
            // is free.
            var other = new Template { ID = Guid.NewGuid().ToString(), Name = template.Name, FileName = "other" };
            Assert.True(repository.CheckTemplateName(other));
            Assert.False(repository.CheckTemplateFileName(other));
        }

        [Fact]
        public void Duplicate_copies_items_styles_and_animations_under_new_ids()
        {
            var template = NewTemplate(1);
            var name = "Copy " + Guid.NewGuid();

            // The same value is passed as the copy's name and file name, and the new template's ID
            // is returned.
            var copyId = repository.DuplicateTemplate(template.ID, name, name);

            Assert.Equal(name, repository.GetTemplate(copyId).FileName);
            Assert.Equal(1, repository.GetTemplate(copyId).Modules.Single().ID);
            Assert.Equal(1, repository.GetTemplate(template.ID).Modules.Single().ID);
            var items = repository.GetTemplateItems(copyId);
            var original = repository.GetTemplateItems(template.ID);
            Assert.Equal(2, items.Count);
            Assert.Equal(2, original.Count);
            // The copied items get new IDs, yet the child's ParentId must point at the copied
            // parent, not at the original.
            Assert.Empty(items.Select(t => t.ID).Intersect(original.Select(t => t.ID)));
            Assert.Equal(items[0].ID, items[1].ParentId);
            Assert.Equal("red", items[1].ItemStyles.Single().PropertyValue);
            Assert.Equal(1, items[1].ItemAnimations.Single().Animation.ID);
            // Styles are copied under new IDs; the original keeps its own module list.
            Assert.NotEqual(original[1].ItemStyles.Single().ID, items[1].ItemStyles.Single().ID);
        }

        [Fact]
        public void Template_is_deleted_with_its_items_styles_and_animations()
        {
            var template = NewTemplate(1);
            // The child is read before the delete so its style and animation IDs are still known
            // for the lookups afterwards.
            var item = repository.GetTemplateItems(template.ID)[1];

            repository.DeleteTemplate(template.ID);

            Assert.Null(repository.GetTemplate(template.ID));
            Assert.Empty(repository.GetTemplateItems(template.ID));
            Assert.Null(repository.GetTemplateItemStyle(item.ItemStyles[0].ID));
            Assert.Null(repository.GetTemplateItemAnimation(item.ItemAnimations[0].ID));
        }
    }
}

using PelnoVex.Shared.DTOs;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Html5;
using PelnoVex.Shared.Infrastructure;
using PelnoVex.Shared.Repository;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace PelnoVex.Tests
{
    [Collection("Database"), Trait("Category", "SQLite")]
    public class HtmlDocumentTests
    {
        private static readonly EditorRepository editorRepository = new EditorRepository();
        private static int order;

        internal static Font SaveFont(string filePath = "club.ttf")
        {
            return new SystemRepository().SaveFont(new Font { ObjectState = ObjectState.Added, Name = $"Font {Guid.NewGuid():N}", FilePath = filePath, IsActive = true });
        }

        /// <summary>
        /// An item with the given animations; fade out (2) and the shrinks (7, 8) stop, the others play.
        /// </summary>
        internal static TemplateItem Item(TemplateItem parent, string fieldName = null, int? fieldTypeId = null, string text = null, params int[] animations)
        {
            var item = new TemplateItem { ObjectState = ObjectState.Added, ID = Guid.NewGuid().ToString(), ParentId = parent?.ID, Order = order++, Name = fieldName ?? "Box", FieldName = fieldName, FieldTypeId = fieldTypeId, TemplateText = text };
            item.ItemAnimations.AddRange(animations.Select(t => new TemplateItemAnimation
            {
                ObjectState = ObjectState.Added, ID = Guid.NewGuid().ToString(), TemplateItemId = item.ID, AnimationId = t, PhaseId = t == 2 || t == 7 || t == 8 ? 2 : 1, Duration = 500
            }));
            return item;
        }

        internal static Template SaveTemplate(Font font, params TemplateItem[] items)
        {
            var template = new Template
            {
                ObjectState = ObjectState.Added, ID = Guid.NewGuid().ToString(), IsActive = true, FontId = font.ID,
                UnitTypeId = 2, AlignTypeId = 1, AlignMargin = 5, FontSize = 20, Duration = 5000
            };
            template.Name = $"Template {template.ID}";
            template.FileName = $"file-{template.ID}";
            editorRepository.SaveTemplate(template);
            items.ToList().ForEach(t => t.TemplateId = template.ID);
            editorRepository.SaveTemplateItems(items.ToList());
            return template;
        }

        private static string Server(string folder, string file) => new Uri(Path.Combine(AppContext.BaseDirectory, folder, file)).AbsolutePath;

        [Fact]
        public void Document_of_a_saved_template_lays_out_styles_animates_and_binds_fields()
        {
            var root = Item(null);
            root.DirectionId = 1;
            var bar = Item(root);
            bar.DirectionId = 4;
            bar.TemplateWeight = 2;
            var title = Item(bar, "Title", 1, "Home", 1, 2, 3, 7);
            title.ItemAnimations[1].Delay = 100;
            title.ItemStyles.Add(new TemplateItemStyle { ObjectState = ObjectState.Added, ID = Guid.NewGuid().ToString(), TemplateItemId = title.ID, PropertyName = "background-image", PropertyValue = "bg.png", Preset = "BackgroundImage" });
            title.ItemStyles.Add(new TemplateItemStyle { ObjectState = ObjectState.Added, ID = Guid.NewGuid().ToString(), TemplateItemId = title.ID, PropertyName = "color", PropertyValue = "red" });
            var logo = Item(bar, "Logo", 3, "logo.png", 4, 8);
            var news = Item(root, "News", 2, "A;B", 5);
            var ticker = Item(root, "Ticker", 2, "C", 6);
            var credits = Item(root, "Credits", 2, "D", 9);
            var font = SaveFont();
            var template = SaveTemplate(font, root, bar, title, logo, news, ticker, credits);

            var saved = editorRepository.GetTemplate(template.ID);
            var items = editorRepository.GetTemplateItems(template.ID);
            // Deleted in the editor but not yet saved: it has no markup, so no script may look it up.
            var gone = Item(root, "Gone", 1, "Away");
            gone.ObjectState = ObjectState.Deleted;
            items.Add(gone);
            var playout = new HtmlDocument().GetDocument(saved, items);
            var preview = new HtmlDocument().GetDocument(saved, items, true, true);

            var t = title.ScriptId;
            var l = logo.ScriptId;
            Assert.Contains($"@font-face {{ font-family: '{font.Name}'; src: url('{Server("Fonts", "club.ttf")}'); }}", playout);
            Assert.Contains("position: absolute; opacity: 0; bottom: 5px; }", playout);
            Assert.Contains($".content-{root.ScriptId} {{ display: flex; flex-direction: column; }}", playout);
            Assert.Contains($".content-{bar.ScriptId} {{ display: flex; flex-direction: row-reverse; flex: 2; }}", playout);
            Assert.Contains($"background-image: url('{Server("Images", "bg.png")}'); ", playout);
            Assert.Contains("color: red; ", playout);
            Assert.True(playout.IndexOf("id=\"Logo\"") < playout.IndexOf("id=\"Title\">Home"));
            Assert.Contains($"<img src=\"{Server("Images", "logo.png")}\"", playout);
            Assert.Contains($"src=\"{Server("Scripts", "jquery.min.js")}\"", playout);

            var play = playout.Substring(playout.IndexOf("function play()"), playout.IndexOf("function stop()") - playout.IndexOf("function play()"));
            var stop = playout.Substring(playout.IndexOf("function stop()"), playout.IndexOf("function update(") - playout.IndexOf("function stop()"));
            Assert.Contains($"content{t}.animate({{ opacity: 1 }}, 500);", play);
            Assert.Contains($"width: content{t}Width,", play);
            Assert.Contains($"height: content{l}Height,", play);
            Assert.Contains("addNewElement(newsLines[i]);", play);
            Assert.Contains("addNewElement('&#8203;');", play);
            Assert.Contains("addNewElement(creditsLines[i]);", play);
            Assert.Contains($"content{t}.animate({{ opacity: 0 }}, 500); }}, 100);", stop);
            Assert.DoesNotContain("index", stop);
            Assert.Contains($"content{t}.animate({{ width: 0, ", stop);
            Assert.Contains($"content{l}.animate({{ height: 0, ", stop);
            Assert.Contains("setTimeout(function() { $('.container').css('opacity', 0); }, 600);", stop);

            Assert.Contains("document.getElementById(\"Title\").innerHTML = ", playout);
            Assert.Contains("document.getElementById(\"Logo\").firstChild.src = ", playout);
            Assert.DoesNotContain("Gone", playout);
            Assert.Contains("newsLines = $(xmlDocument).find(\"componentData[id = 'News'] data\")", playout);
            Assert.Contains("var newsLines = [], ", playout);
            Assert.DoesNotContain("$(document).ready", playout);

            Assert.Contains("var newsLines = ['A','B'], ", preview);
            Assert.Contains("$(document).ready(function() { play(); setTimeout(stop, 5000); });", preview);
            Assert.Contains("src: url('../Fonts/club.ttf')", preview);
            Assert.Contains("background-image: url('../Images/bg.jpg');", preview);
            Assert.Contains("background-image: url('../Images/bg.png');", preview);
            Assert.Contains("<img src=\"../Images/logo.png\"", preview);
            Assert.Contains("src=\"../Scripts/jquery.min.js\"", preview);
        }

        [Fact]
        public void League_document_adds_rows_alternate_rows_and_groups_into_the_rows_container()
        {
            var font = SaveFont();
            var root = Item(null);
            var main = SaveTemplate(font, root, Item(root, "Rows"));
            var rowRoot = Item(null);
            var rowClub = Item(rowRoot, "Club", 1, "Alpha", 1);
            var row = SaveTemplate(font, rowRoot, rowClub);
            var alterRoot = Item(null);
            var alter = SaveTemplate(font, alterRoot, Item(alterRoot, "Club", 1, "Beta"));
            var groupRoot = Item(null);
            var group = SaveTemplate(font, groupRoot, Item(groupRoot, "Group", 1, "Group A"));

            var html = new HtmlLeagueDocument().GetDocument(main.ID, row.ID, alter.ID, group.ID, "Rows",
                new List<LeagueMappingDto> { new LeagueMappingDto { FieldName = "Club", ColumnName = "club_name" }, new LeagueMappingDto { FieldName = "Logo", ColumnName = "club_logo", IsImage = true } },
                new List<LeagueMappingDto> { new LeagueMappingDto { FieldName = "Group", ColumnName = "group_name" } });

            foreach (var item in new[] { root, rowRoot, alterRoot, groupRoot })
            {
                Assert.Contains($".content-{item.ScriptId} {{ }}", html);
            }
            Assert.Contains("<div class=\"content-" + root.ScriptId, html);
            Assert.Contains("function getRowTemplate(groupIndex, index) {\nif (index % 2 == 0) {\n$('#Rows').append('<div class=\"content-" + rowRoot.ScriptId
                + "\" id=\"content-" + rowRoot.ScriptId + "' + groupIndex + '_' + index + '\">", html.Replace("\r\n", "\n"));
            Assert.Contains("} else {\n$('#Rows').append('<div class=\"content-" + alterRoot.ScriptId, html.Replace("\r\n", "\n"));
            Assert.Contains("<div class=\"content-" + rowClub.ScriptId + "\" id=\"Club' + groupIndex + '_' + index + '\">Alpha", html);
            // A data refresh calls update again, which rebuilds the groups and rows in place of the old ones.
            Assert.Contains(" $('#Rows').empty();\n $(xmlDocument).find('templateGroups').children().each(function(groupIndex) {\n  getGroupTemplate(groupIndex);", html.Replace("\r\n", "\n"));
            Assert.Contains("$('#Rows').append('<div class=\"content-" + groupRoot.ScriptId + "\" id=\"content-" + groupRoot.ScriptId + "' + groupIndex + '\">", html);
            Assert.Contains("document.getElementById(\"Group\" + groupIndex).innerHTML = $(this).find(\"headerData[id = 'group_name']\")", html);
            Assert.Contains("document.getElementById(\"Club\" + groupIndex + '_' + index).innerHTML = $(this).find(\"data[id = 'club_name']\")", html);
            Assert.Contains("document.getElementById(\"Logo\" + groupIndex + '_' + index).firstChild.src = $(this).find(\"data[id = 'club_logo']\")", html);
            Assert.Contains($"var content{rowClub.ScriptId} = $('#Club' + groupIndex + '_' + index);", html);
            Assert.Contains($"content{rowClub.ScriptId}.animate({{ opacity: 1 }}, 500); }}, 0 + index * 200);", html);
        }
    }
}

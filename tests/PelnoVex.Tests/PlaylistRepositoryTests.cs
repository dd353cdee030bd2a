/*
 * Exercises the playlist repository against the SQLite database: adding an item with visible
 * fields, hidden parameters and router rows, starting and editing it, moving items in the list,
 * deleting items and playlists, and reading data source mappings. AddItem gives each item its own
 * channel and external template and relies on AddPlaylistItem setting the order. Each test makes
 * its own playlist with a GUID in its name, so the item lists read back hold only its own items.
 */
using PelnoVex.Shared.Context;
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
    public class PlaylistRepositoryTests
    {
        private readonly PlaylistRepository repository = new PlaylistRepository();

        private Playlist NewPlaylist()
        {
            // SavePlaylist returns the saved playlist, whose ID the items use.
            return repository.SavePlaylist(new Playlist { ObjectState = ObjectState.Added, Name = "Playlist " + Guid.NewGuid(), Shortcut = "F1", IsActive = true });
        }

        private void AddItem(Playlist playlist, string text)
        {
            var channel = new ChannelConfig { ObjectState = ObjectState.Added, Name = "Channel", ServerAdress = "127.0.0.1", ServerPort = 5250, ServerChannel = 1 };
            new SystemRepository().SaveChannel(channel);
            var external = new TemplateExternal { ObjectState = ObjectState.Added, ID = Guid.NewGuid().ToString(), Name = "External", IsActive = true };
            new SystemRepository().SaveExternalTemplate(external);
            var item = new PlaylistItem { PlaylistId = playlist.ID, ChannelId = channel.ID, Layer = 20, TemplateId = external.ID };
            var fields = new List<PlaylistField> { new PlaylistField { FieldName = "title", FieldValue = text, FieldTypeId = 1 } };
            var probels = new List<PlaylistProbel> { new PlaylistProbel { PhaseId = 1, FieldName = "ProbelSource", FieldValue = "4" } };
            // The dictionary entries become hidden fields with no field type, and the router rows
            // are stored with the item.
            repository.AddPlaylistItem(item, fields, new Dictionary<string, string> { { "PageSize", "10" } }, probels);
        }

        [Fact]
        public void Item_is_added_with_visible_and_hidden_fields_and_router_rows_started_and_edited()
        {
            var playlist = NewPlaylist();
            AddItem(playlist, "Headline");

            var item = repository.GetPlaylistItems(playlist).Single();
            // The first item added to a playlist gets order 1.
            Assert.Equal(1, item.Order);
            Assert.Equal(("Channel", "External"), (item.ChannelConfig.Name, item.TemplateExternal.Name));
            // The item refers to an external template, so Template stays null and TemplateExternal
            // is loaded.
            Assert.Null(item.Template);
            Assert.Contains(item.PlaylistFields, t => !t.IsHidden && t.FieldName == "title" && t.FieldValue == "Headline" && t.FieldTypeId == 1);
            Assert.Contains(item.PlaylistFields, t => t.IsHidden && t.FieldName == "PageSize" && t.FieldValue == "10" && t.FieldTypeId == null);
            Assert.Equal("4", item.PlaylistProbels.Single(t => t.PhaseId == 1).FieldValue);

            // As the playlist view starts an item: the loaded item is marked running and saved.
            item.ObjectState = ObjectState.Modified;
            item.IsRunning = true;
            item.StartedAt = new DateTime(2024, 5, 1, 20, 15, 0);
            repository.SavePlaylistItem(item);
            Assert.Equal(item.StartedAt, repository.GetRunningPlaylistItems().Single(t => t.ID == item.ID).StartedAt);

            // As the fields window saves the item's fields after an edit.
            var field = item.PlaylistFields.Single(t => !t.IsHidden);
            (field.ObjectState, field.FieldValue) = (ObjectState.Modified, "Edited");
            repository.SavePlaylistFields(item.PlaylistFields);
            // GetPlaylistItem looks the item up by playlist and order.
            Assert.Equal("Edited", repository.GetPlaylistItem(playlist.ID, 1).PlaylistFields.Single(t => !t.IsHidden).FieldValue);
        }

        [Fact]
        public void Items_move_up_and_down_and_the_ends_stay()
        {
            var playlist = NewPlaylist();
            AddItem(playlist, "A");
            AddItem(playlist, "B");
            AddItem(playlist, "C");
            // Concatenates the visible field of each item in list order, so the three items read
            // "ABC" before any move.
            string Order() => string.Concat(repository.GetPlaylistItems(playlist).Select(t => t.PlaylistFields.Single(f => !f.IsHidden).FieldValue));

            // Moving the third item (C) up gives "ACB".
            repository.UpdatePlaylistItemOrder(repository.GetPlaylistItems(playlist)[2], true);
            Assert.Equal("ACB", Order());
            // Moving the first item (A) down swaps it with C, giving "CAB".
            repository.UpdatePlaylistItemOrder(repository.GetPlaylistItems(playlist)[0], false);
            Assert.Equal("CAB", Order());
            // The first item moving up and the last moving down are both ignored, so the order
            // stays "CAB".
            repository.UpdatePlaylistItemOrder(repository.GetPlaylistItems(playlist)[0], true);
            repository.UpdatePlaylistItemOrder(repository.GetPlaylistItems(playlist)[2], false);
            Assert.Equal("CAB", Order());
        }

        [Fact]
        public void Item_and_playlist_are_deleted_with_their_rows()
        {
            var playlist = NewPlaylist();
            AddItem(playlist, "A");
            AddItem(playlist, "B");

            repository.DeletePlaylistItem(repository.GetPlaylistItems(playlist)[0].ID);
            Assert.Equal("B", repository.GetPlaylistItems(playlist).Single().PlaylistFields.Single(t => !t.IsHidden).FieldValue);

            var itemId = repository.GetPlaylistItems(playlist).Single().ID;
            // Deleting the playlist takes its remaining item with it, and the context check below
            // shows the item's router rows go too.
            repository.DeletePlaylist(playlist.ID);
            Assert.Empty(repository.GetPlaylistItems(playlist));
            Assert.DoesNotContain(repository.GetPlaylists(false), t => t.ID == playlist.ID);
            using (var context = new PelnoVexContext())
            {
                Assert.False(context.PlaylistProbels.Any(t => t.PlaylistItemId == itemId), "the item's router parameters stay");
            }
        }

        [Fact]
        public void Data_source_mappings_are_saved_and_read_per_template_and_source()
        {
            // The template id belongs to no saved template, so mappings are stored and read by the
            // id alone.
            var templateId = Guid.NewGuid().ToString();
            repository.SaveTemplateDataSourceMappings(new List<TemplateDataSourceMapping> {
                new TemplateDataSourceMapping { ObjectState = ObjectState.Added, TemplateId = templateId, DataSourceId = 7, FieldName = "title", ColumnName = "Name" },
                new TemplateDataSourceMapping { ObjectState = ObjectState.Added, TemplateId = templateId, DataSourceId = 8, FieldName = "title", ColumnName = "Other" } });

            // Only the mapping for source 7 comes back; the one for source 8 under the same
            // template and field is left out.
            Assert.Equal("Name", repository.GetTemplateDataSourceMappings(templateId, 7).Single().ColumnName);
        }
    }
}

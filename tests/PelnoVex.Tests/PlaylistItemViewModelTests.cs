/*
 * Covers PlaylistItemViewModel in two parts. The first class computes times without a database:
 * the next data refresh from the stored start, update counter and data source interval, and the
 * stop time from the duration of the internal or external template. The second class saves an item
 * through the repository the way the playlist view, a background loop and the fields window do,
 * and reads each change back.
 */
using PelnoVex.Manager.ViewModels;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Infrastructure;
using PelnoVex.Shared.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace PelnoVex.Tests
{
    /// <summary>
    /// No database collection attribute, since these cases build entities in memory only.
    /// </summary>
    public class PlaylistItemViewModelTests
    {
        /// <summary>
        /// Shared with the database class below so both use the same start time.
        /// </summary>
        internal static readonly DateTime start = new DateTime(2024, 5, 1, 20, 0, 0);

        [Fact]
        public void Next_update_and_stop_times_come_from_the_stored_start_counter_interval_and_duration()
        {
            // With interval 10 and counter 2 the next update is 30 s after the start, (2 + 1) ×
            // 10; the duration 5000 is in milliseconds, giving a stop time 5 s after the start.
            var item = new PlaylistItemViewModel(new PlaylistItem { DataSourceId = 4, DataSourceInterval = 10, Template = new Template { Duration = 5000 }, StartedAt = start, UpdateCounter = 2 });
            // Without a data source there is no next update, and the external template's 3000
            // gives a stop 3 s after the start.
            var external = new PlaylistItemViewModel(new PlaylistItem { TemplateExternal = new TemplateExternal { Duration = 3000 }, StartedAt = start });

            Assert.Equal((start.AddSeconds(30), start.AddSeconds(5)), (item.NextUpdateTime, item.StopTime));
            Assert.Equal((null, start.AddSeconds(3)), (external.NextUpdateTime, external.StopTime));
            // A template with no duration set gives no stop time.
            Assert.Null(new PlaylistItemViewModel(new PlaylistItem { Template = new Template(), StartedAt = start }).StopTime);
        }
    }

    [Collection("Database"), Trait("Category", "SQLite")]
    public class PlaylistItemViewModelDatabaseTests
    {
        private readonly PlaylistRepository repository = new PlaylistRepository();
        private readonly DateTime start = PlaylistItemViewModelTests.start;

        [Fact]
        public void Start_background_update_stop_and_edited_field_value_are_saved()
        {
            var systemRepository = new SystemRepository();
            var channel = new ChannelConfig { ObjectState = ObjectState.Added, Name = "Channel", ServerAdress = "127.0.0.1", ServerPort = 5250, ServerChannel = 1 };
            systemRepository.SaveChannel(channel);
            var external = new TemplateExternal { ObjectState = ObjectState.Added, ID = Guid.NewGuid().ToString(), Name = "External", Fields = "title", IsActive = true };
            systemRepository.SaveExternalTemplate(external);
            var playlist = repository.SavePlaylist(new Playlist { ObjectState = ObjectState.Added, Name = "Playlist " + Guid.NewGuid(), Shortcut = "F2", IsActive = true });
            repository.AddPlaylistItem(new PlaylistItem { PlaylistId = playlist.ID, ChannelId = channel.ID, Layer = 20, TemplateId = external.ID },
                new List<PlaylistField> { new PlaylistField { FieldName = "title", FieldValue = "Headline" } });
            // Re-queries each time it is called, so every assertion sees what the database holds
            // at that moment.
            PlaylistItem Running() => repository.GetRunningPlaylistItems().SingleOrDefault(t => t.PlaylistId == playlist.ID);

            // As the playlist view starts an item.
            var item = new PlaylistItemViewModel(repository.GetPlaylistItems(playlist).Single());
            (item.IsRunning, item.IsFinished, item.Status, item.StartedAt, item.FinishedAt, item.UpdateCounter) = (true, false, "ON AIR", start, null, 0);
            repository.SavePlaylistItem(item.PlaylistItem);
            Assert.Equal(("ON AIR", start, 0), (Running().Status, Running().StartedAt, Running().UpdateCounter));

            // As the background loop counts an update on a fresh row.
            var background = new PlaylistItemViewModel(Running());
            background.UpdateCounter++;
            repository.SavePlaylistItem(background.PlaylistItem);
            Assert.Equal(1, Running().UpdateCounter);

            // As the playlist view stops it.
            (item.IsRunning, item.IsFinished, item.Status, item.FinishedAt, item.UpdateCounter) = (false, true, "Stopped", start.AddMinutes(1), null);
            repository.SavePlaylistItem(item.PlaylistItem);
            // A stopped item drops out of the running list.
            Assert.Null(Running());
            var stopped = repository.GetPlaylistItems(playlist).Single();
            Assert.Equal((true, "Stopped", start.AddMinutes(1)), (stopped.IsFinished, stopped.Status, stopped.FinishedAt));

            // As the fields window edits and saves a value.
            new PlaylistFieldViewModel(stopped.PlaylistFields.Single()).FieldValue = "Edited";
            repository.SavePlaylistFields(stopped.PlaylistFields);
            Assert.Equal("Edited", repository.GetPlaylistItems(playlist).Single().PlaylistFields.Single().FieldValue);
        }
    }
}

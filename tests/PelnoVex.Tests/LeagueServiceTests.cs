/*
 * Drives the leagues module from database rows to a playout server: a playlist item whose hidden
 * parameters name a season, round and export type is played by LeagueService. The test starts an
 * AmcpServer on a free port, makes a new channel pointing at it the only active one, and saves a
 * season with one scheduled match. It also saves a main and a row HTML template, an export option
 * tying them together, and a header and a row mapping. It then checks the HTML file written to the
 * channel's templates folder and the template name and XML data the server received on layer 10.
 */
using CasparCG.Stub;
using PelnoVex.Manager.Services;
using PelnoVex.Manager.ViewModels;
using PelnoVex.Shared.Entities;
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
    public class LeagueServiceTests
    {
        [Fact]
        public void Leagues_playlist_item_uploads_its_document_and_plays_the_schedule_with_its_mappings()
        {
            // Port 0 lets the system choose a free port, which the channel below reads back from
            // server.Port.
            var server = new AmcpServer(0);
            server.Start();
            var systemRepository = new SystemRepository();
            // Every other active channel is switched off first, so only the channel saved below is
            // active.
            foreach (var active in systemRepository.GetChannels(true))
            {
                (active.ObjectState, active.IsActive) = (ObjectState.Modified, false);
                systemRepository.SaveChannel(active);
            }
            // The folder is new and unique, so the HTML file found there can only come from this
            // play.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            var channel = new ChannelConfig { ObjectState = ObjectState.Added, Name = "Leagues", IsActive = true, ServerAdress = "127.0.0.1", ServerPort = server.Port, ServerChannel = 1, TemplatesFolderPath = folder };
            systemRepository.SaveChannel(channel);

            var leagues = new LeagueRepository();
            var country = new Country { ObjectState = ObjectState.Added, Name = "Country", IsActive = true };
            leagues.SaveCountry(country);
            var league = new League { ObjectState = ObjectState.Added, Name = "First League", IsActive = true, CountryId = country.ID };
            leagues.SaveLeague(league);
            var season = new Season { ObjectState = ObjectState.Added, LeagueId = league.ID, YearFrom = 2024, YearTo = 2025, IsActive = true };
            leagues.SaveSeason(season);
            var clubs = new[] { "Alpha", "Beta" }.Select(t => new Club { ObjectState = ObjectState.Added, Name = t, ImagePath = t + ".png", IsActive = true, CountryId = country.ID }).ToList();
            clubs.ForEach(leagues.SaveClub);
            // The match is in round 2, the round the playlist item asks for, and its 18:30 start
            // later shows up as StartTime.
            leagues.SaveMatch(new Match { ObjectState = ObjectState.Added, SeasonId = season.ID, RoundNumber = 2, HomeClubId = clubs[0].ID, AwayClubId = clubs[1].ID, StatusId = 1, Start = new DateTime(2024, 8, 3, 18, 30, 0) });

            var font = HtmlDocumentTests.SaveFont();
            var root = HtmlDocumentTests.Item(null);
            // The main template has a Title field and a Rows field, and the row template has a
            // Club field; the same font is used for both.
            var main = HtmlDocumentTests.SaveTemplate(font, root, HtmlDocumentTests.Item(root, "Title", 1), HtmlDocumentTests.Item(root, "Rows", 2));
            var rowRoot = HtmlDocumentTests.Item(null);
            var row = HtmlDocumentTests.SaveTemplate(font, rowRoot, HtmlDocumentTests.Item(rowRoot, "Club", 1));
            // RowsContainerField names the main template field, Rows, that receives the rendered
            // rows of RowTemplateId.
            var option = new LeagueOption { ObjectState = ObjectState.Added, SeasonId = season.ID, ExportTypeId = 1, TemplateId = main.ID, RowsContainerField = "Rows", RowTemplateId = row.ID };
            leagues.SaveLeagueOption(option);
            leagues.SaveMappings(new List<LeagueOptionMapping>
            {
                new LeagueOptionMapping { ObjectState = ObjectState.Added, LeagueOptionId = option.ID, MappingTypeId = 1, FieldName = "Title", FieldTypeId = 1, ColumnName = "@@LeagueName @@SeasonName, round @@RoundNumber" },
                new LeagueOptionMapping { ObjectState = ObjectState.Added, LeagueOptionId = option.ID, MappingTypeId = 2, FieldName = "Club", FieldTypeId = 1, ColumnName = "HomeClub" }
            });

            // As the leagues screen adds the item and the playlist view loads and plays it.
            var playlists = new PlaylistRepository();
            var playlist = playlists.SavePlaylist(new Playlist { ObjectState = ObjectState.Added, Name = "Playlist " + Guid.NewGuid(), Shortcut = "F3", IsActive = true });
            // The dictionary becomes the item's hidden fields; Module "Leagues" is what makes
            // IsLeaguesModule true on the view model below.
            playlists.AddPlaylistItem(new PlaylistItem { PlaylistId = playlist.ID, ChannelId = channel.ID, Layer = 10, TemplateId = main.ID },
                new List<PlaylistField> { new PlaylistField { FieldName = "Name", FieldValue = "2024/25, Round #2, Schedule" } },
                new Dictionary<string, string> { { "Module", "Leagues" }, { "SeasonId", season.ID.ToString() }, { "RoundNumber", "2" }, { "ExportType", "Schedule" } });
            var item = new PlaylistItemViewModel(playlists.GetPlaylistItems(playlist).Single());
            Assert.True(item.IsLeaguesModule);
            new LeagueService().PlayLeagueModuleTemplate(item.PlaylistItem);

            // The uploaded HTML selects the row's data element by the mapped column name HomeClub,
            // not by the field name Club.
            Assert.Contains("find(\"data[id = 'HomeClub']\")", File.ReadAllText(Path.Combine(folder, main.FileName + ".html")));
            // Layers are keyed as channel-layer, here server channel 1 and item layer 10.
            Assert.Equal(main.FileName, server.Layers["1-10"].Template);
            var data = server.Layers["1-10"].Data;
            Assert.StartsWith("<leagueData><templateData><componentData id=\"Title\"><data id=\"text\" value=\"First League 2024/25, round 2\" />", data);
            // Rows are grouped, and the first row of group 0 holds the home club of the round's
            // only match.
            Assert.Contains("<groupData id=\"0\"><groupRows><rowData id=\"0\"><data id=\"HomeClub\" value=\"Alpha\" />", data);
            // StartTime is sent with the row data although no mapping names it.
            Assert.Contains("<data id=\"StartTime\" value=\"18:30\" />", data);
        }
    }
}

/*
 * Tests for the XML that XmlHelper and XmlLeagueHelper build for templates, checked against exact
 * expected strings. The first class covers dynamic fields, playlist fields and league schedules,
 * results and standings, all built with one shared channel. The second class writes a temporary
 * CSV file and saves a column mapping through PlaylistRepository. It then checks the rows that
 * GetTemplateData reads back from that data source.
 */
using PelnoVex.Manager.Helpers;
using PelnoVex.Manager.ViewModels;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Infrastructure;
using PelnoVex.Shared.Repository;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace PelnoVex.Tests
{
    /// <summary>
    /// Template data as the module screens and the playlist send it; quotes stay escaped for AMCP.
    /// </summary>
    public class XmlHelperTests
    {
        /// <summary>
        /// Only the server folder shows up in the expected output: an image value becomes that
        /// folder plus "/Images/" plus the file name, so club.png gives
        /// /srv/caspar/Images/club.png.
        /// </summary>
        private static readonly ChannelConfig channel = new ChannelConfig { TemplatesFolderPath = "/srv/local", TemplatesFolderServerPath = "/srv/caspar" };

        /// <summary>
        /// Each \\\" in the literal yields a backslash followed by a quote, so Data("a", "1") gives
        /// &lt;componentData id=\"a\"&gt;… with the quotes still escaped. It is internal so the
        /// data source tests can reuse it.
        /// </summary>
        internal static string Data(string id, string value) => $"<componentData id=\\\"{id}\\\"><data id=\\\"text\\\" value=\\\"{value}\\\" /></componentData>";

        /// <summary>
        /// Logo file names are the club name plus ".png", which the league tests expect back as
        /// server image paths. The start is on the given day of May 2024 at minute zero, and scores
        /// stay null unless given.
        /// </summary>
        private static Match NewMatch(string home, string away, int day, int hour, int? homeScore = null, int? awayScore = null) => new Match
        {
            HomeClub = new Club { Name = home, ImagePath = home + ".png" }, AwayClub = new Club { Name = away, ImagePath = away + ".png" },
            Start = new DateTime(2024, 5, day, hour, 0, 0), HomeScore = homeScore, AwayScore = awayScore
        };

        [Fact]
        public void Dynamic_fields_give_one_component_each_and_images_with_a_value_a_path_on_the_server()
        {
            // The expected value escapes &, <, " and > as &amp;, &lt;, &quot; and &gt;.
            var title = new DynamicFieldViewModel("title", 1) { FieldValue = "Goal & <\"Win\">" };
            // Under field type 3 a value is expected as a server image path, while the empty photo
            // field below still yields a component with an empty value.
            var logo = new DynamicFieldViewModel("logo", 3) { FieldValue = "club.png" };
            var emptyImage = new DynamicFieldViewModel("photo", 3);

            Assert.Equal("<templateData>" + Data("title", "Goal &amp; &lt;&quot;Win&quot;&gt;") + Data("logo", "/srv/caspar/Images/club.png") + Data("photo", "") + "</templateData>",
                XmlHelper.GetTemplateData(channel, new List<DynamicFieldViewModel> { title, logo, emptyImage }));
        }

        [Fact]
        public void Playlist_fields_of_one_name_are_joined_and_hidden_parameters_sent_too()
        {
            // The two "lines" entries are expected to merge into one component "A;B" in list
            // order. The hidden entry is still sent, and the type 3 field without a value gives an
            // empty value rather than a path.
            var fields = new List<PlaylistField>
            {
                new PlaylistField { FieldName = "lines", FieldValue = "A", FieldTypeId = 2 },
                new PlaylistField { FieldName = "lines", FieldValue = "B", FieldTypeId = 2 },
                new PlaylistField { FieldName = "refreshInterval", FieldValue = "60", IsHidden = true },
                new PlaylistField { FieldName = "photo", FieldTypeId = 3 }
            };

            Assert.Equal("<templateData>" + Data("lines", "A;B") + Data("refreshInterval", "60") + Data("photo", "") + "</templateData>", XmlHelper.GetTemplateData(channel, fields));
        }

        [Fact]
        public void Schedule_grouped_by_day_has_a_header_and_its_rows_per_day()
        {
            // The input order is day 4, day 5, day 4. Both day 4 matches are expected in group 0
            // as rows 0 (18:00) and 1 (20:00), and the day 5 match in group 1.
            var matches = new List<Match> { NewMatch("Alpha", "Beta", 4, 18), NewMatch("Gamma", "Delta", 5, 16), NewMatch("Beta", "Gamma", 4, 20) };

            // The @@LeagueName placeholder is expected to pass through unchanged.
            var xml = XmlLeagueHelper.GetScheduleData(channel, new List<DynamicFieldViewModel> { new DynamicFieldViewModel("title") { FieldValue = "@@LeagueName" } }, matches, true);

            // Group headers carry the date both as dd.MM. and as dd.MM.yyyy.
            Assert.StartsWith("<leagueData><templateData>" + Data("title", "@@LeagueName") + "</templateData><templateGroups><groupData id=\\\"0\\\"><groupHeader>"
                + "<headerData id=\\\"ShortStartDate\\\" value=\\\"04.05.\\\" /><headerData id=\\\"LongStartDate\\\" value=\\\"04.05.2024\\\" /></groupHeader><groupRows>"
                + "<rowData id=\\\"0\\\"><data id=\\\"HomeClub\\\" value=\\\"Alpha\\\" /><data id=\\\"HomeLogo\\\" value=\\\"/srv/caspar/Images/Alpha.png\\\" />", xml);
            Assert.Contains("<rowData id=\\\"1\\\"><data id=\\\"HomeClub\\\" value=\\\"Beta\\\" />", xml);
            Assert.Contains("<data id=\\\"StartDateTime\\\" value=\\\"04.05.2024 20:00\\\" /><data id=\\\"StartTime\\\" value=\\\"20:00\\\" /></rowData></groupRows></groupData><groupData id=\\\"1\\\">", xml);
            // The last row is the 16:00 day 5 match, closing group 1 and the document.
            Assert.EndsWith("<data id=\\\"StartTime\\\" value=\\\"16:00\\\" /></rowData></groupRows></groupData></templateGroups></leagueData>", xml);
        }

        [Fact]
        public void Results_rows_carry_both_scores()
        {
            // The results call takes no grouping flag. Its expected output is one group 0 without
            // a header, with the ampersand in the club name escaped.
            var xml = XmlLeagueHelper.GetResultsData(channel, new List<DynamicFieldViewModel>(), new List<Match> { NewMatch("Alpha & Co", "Beta", 4, 18, 2, 1) });

            Assert.Contains("<groupData id=\\\"0\\\"><groupRows><rowData id=\\\"0\\\"><data id=\\\"HomeClub\\\" value=\\\"Alpha &amp; Co\\\" />", xml);
            Assert.Contains("<data id=\\\"HomeScore\\\" value=\\\"2\\\" /><data id=\\\"AwayScore\\\" value=\\\"1\\\" /></rowData>", xml);
        }

        [Fact]
        public void Standings_rows_carry_the_table_columns()
        {
            // Losses is not set here, yet the row is expected to carry 0, which equals Matches
            // minus Wins minus Ties (3 - 2 - 1).
            var standing = new Standing { Rank = 1, ClubName = "Alpha", ClubLogo = "Alpha.png", Matches = 3, Wins = 2, Ties = 1, Score = "7:2", ScoreDiff = 5, Points = 7 };

            var xml = XmlLeagueHelper.GetStandingsData(channel, new List<DynamicFieldViewModel>(), new List<Standing> { standing });

            Assert.Contains("<rowData id=\\\"0\\\"><data id=\\\"Rank\\\" value=\\\"1\\\" /><data id=\\\"ClubName\\\" value=\\\"Alpha\\\" /><data id=\\\"ClubLogo\\\" value=\\\"/srv/caspar/Images/Alpha.png\\\" />"
                + "<data id=\\\"Matches\\\" value=\\\"3\\\" /><data id=\\\"Wins\\\" value=\\\"2\\\" /><data id=\\\"Ties\\\" value=\\\"1\\\" /><data id=\\\"Losses\\\" value=\\\"0\\\" />"
                + "<data id=\\\"Score\\\" value=\\\"7:2\\\" /><data id=\\\"ScoreDiff\\\" value=\\\"5\\\" /><data id=\\\"Points\\\" value=\\\"7\\\" /></rowData>", xml);
        }
    }

    /// <summary>
    /// The xUnit collection keeps these tests from running in parallel with other tests in the
    /// "Database" collection. The trait lets runs include or exclude SQLite tests.
    /// </summary>
    [Collection("Database"), Trait("Category", "SQLite")]
    public class XmlHelperDataSourceTests
    {
        [Fact]
        public void Data_source_item_sends_the_column_of_its_saved_mapping_from_every_row()
        {
            // A fresh GUID name keeps repeated runs from sharing a file.
            var path = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.csv");
            File.WriteAllLines(path, new[] { "Points,Club", "3,Alpha", "1,Beta" });
            // A random ID keeps this source's mapping apart from rows that earlier runs left in
            // the database. With a header row, the data rows are 3,Alpha and 1,Beta.
            var dataSource = new DataSource { ID = new Random().Next(1000, int.MaxValue), TypeId = 2, FileHasHeaderRow = true, FilePath = path };
            var template = new Template { ID = Guid.NewGuid().ToString() };
            new PlaylistRepository().SaveTemplateDataSourceMappings(new List<TemplateDataSourceMapping> {
                new TemplateDataSourceMapping { ObjectState = ObjectState.Added, TemplateId = template.ID, DataSourceId = dataSource.ID, FieldName = "lines", ColumnName = "Club" } });

            // The mapped Club column from every row is expected joined by ";", followed by the
            // extra dictionary entry as its own component.
            Assert.Equal("<templateData>" + XmlHelperTests.Data("lines", "Alpha;Beta") + XmlHelperTests.Data("difference", "50") + "</templateData>",
                XmlHelper.GetTemplateData(template, dataSource, "lines", new Dictionary<string, string> { { "difference", "50" } }));
            // Without a mapping the first column is sent.
            Assert.Equal("<templateData>" + XmlHelperTests.Data("other", "3;1") + "</templateData>", XmlHelper.GetTemplateData(template, dataSource, "other"));
        }
    }
}

/*
 * Checks that importing matches from a JSON file stops at the first row whose club name matches no
 * saved club. The test saves a country, league, season and two clubs whose names carry a random
 * tag, then writes a two-match file to the temp folder where the second match names a club that
 * was never saved. The import must throw, and the round read back must hold only the first match,
 * with its date, time, scores and status taken from the file.
 */
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Infrastructure;
using PelnoVex.Shared.Repository;
using PelnoVex.Shared.Services;
using System;
using System.IO;
using Xunit;

namespace PelnoVex.Tests
{
    [Collection("Database"), Trait("Category", "SQLite")]
    public class ImportServiceTests
    {
        [Fact]
        public void Matches_are_imported_from_json_until_a_club_name_is_unknown()
        {
            var repository = new LeagueRepository();
            // The tag keeps these names unique among rows that other tests leave in the shared
            // database, so the name lookups during import hit only this test's clubs.
            var tag = Guid.NewGuid().ToString("N");
            var country = new Country { ObjectState = ObjectState.Added, Name = $"Country {tag}", IsActive = true };
            repository.SaveCountry(country);
            var league = new League { ObjectState = ObjectState.Added, Name = "League", IsActive = true, CountryId = country.ID };
            repository.SaveLeague(league);
            var season = new Season { ObjectState = ObjectState.Added, LeagueId = league.ID, YearFrom = 2026, IsActive = true };
            repository.SaveSeason(season);
            repository.SaveClub(new Club { ObjectState = ObjectState.Added, Name = $"Alpha {tag}", IsActive = true, CountryId = country.ID });
            repository.SaveClub(new Club { ObjectState = ObjectState.Added, Name = $"Beta {tag}", IsActive = true, CountryId = country.ID });
            var path = Path.Combine(Path.GetTempPath(), $"{tag}.json");
            // Dates are written as day.month.year and times as hours:minutes; the second match's
            // home club, Gamma, has no saved row.
            File.WriteAllText(path, "{ \"matches\": ["
                + $"{{ \"startDate\": \"14.03.2026\", \"startTime\": \"18:30\", \"home\": {{ \"name\": \"Alpha {tag}\" }}, \"away\": {{ \"name\": \"Beta {tag}\" }}, \"score\": {{ \"home\": 2, \"away\": 1 }} }},"
                + $"{{ \"startDate\": \"15.03.2026\", \"startTime\": \"15:00\", \"home\": {{ \"name\": \"Gamma {tag}\" }}, \"away\": {{ \"name\": \"Alpha {tag}\" }}, \"score\": {{ \"home\": 0, \"away\": 0 }} }} ] }}");

            // The third argument is the round the matches go into; the round read back below is 7
            // as well.
            Assert.Throws<InvalidOperationException>(() => new ImportService().ImportMatches(path, season.ID, 7));

            // Exactly one match means the first row stays saved after the import fails on the
            // second.
            var match = Assert.Single(repository.GetMatches(season.ID, 7));
            Assert.Equal(($"Alpha {tag}", $"Beta {tag}"), (match.HomeClub.Name, match.AwayClub.Name));
            Assert.Equal(new DateTime(2026, 3, 14, 18, 30, 0), match.Start);
            // A scored match comes in with status 3, the status GetMaxRoundNumber counts as
            // finished in LeagueRepositoryTests.
            Assert.Equal((2, 1, 3), (match.HomeScore, match.AwayScore, match.StatusId));
        }
    }
}

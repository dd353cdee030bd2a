/*
 * Exercises the league repository end to end against the SQLite database: countries, clubs,
 * leagues and seasons with their parents loaded, matches with the highest finished round,
 * standings, and export options with their field mappings. Small helpers add rows with the Added
 * state and rely on each Save call setting the entity's ID, which later rows then use as their
 * parent id. Names carry a new GUID so rows left by other tests in the shared database don't
 * collide with lookups by name or ID.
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
    /// <summary>
    /// Every database test class shares the "Database" collection, and xUnit runs the classes of
    /// one collection one after another, so they never touch the database at the same time.
    /// </summary>
    [Collection("Database"), Trait("Category", "SQLite")]
    public class LeagueRepositoryTests
    {
        /// <summary>
        /// xUnit builds a new instance for each fact, so each test gets its own repository.
        /// </summary>
        private readonly LeagueRepository repository = new LeagueRepository();

        private Country NewCountry()
        {
            var country = new Country { ObjectState = ObjectState.Added, Name = "Country " + Guid.NewGuid(), IsActive = true };
            repository.SaveCountry(country);
            return country;
        }

        private Club NewClub(Country country, string name)
        {
            // The image path is the bare name plus ".png", which the standings test reads back as
            // "A.png".
            var club = new Club { ObjectState = ObjectState.Added, Name = name + " " + Guid.NewGuid(), ImagePath = name + ".png", IsActive = true, CountryId = country.ID };
            repository.SaveClub(club);
            return club;
        }

        private Season NewSeason()
        {
            // Each season gets its own new country and league, so seasons made in one test share
            // no parent rows.
            var league = new League { ObjectState = ObjectState.Added, Name = "League", IsActive = true, CountryId = NewCountry().ID };
            repository.SaveLeague(league);
            // YearFrom 2023 and YearTo 2024 give the season text "2023/24".
            var season = new Season { ObjectState = ObjectState.Added, LeagueId = league.ID, YearFrom = 2023, YearTo = 2024, IsActive = true };
            repository.SaveSeason(season);
            return season;
        }

        private Match NewMatch(Season season, int round, Club home, Club away, int? homeScore, int? awayScore, int statusId = 3)
        {
            // The round doubles as the day of August, so round 3 starts on 3 Aug 2023 at 18:30 and
            // rounds above 31 would not make a valid date; status 3 is the finished status the
            // standings and GetMaxRoundNumber count.
            var match = new Match { ObjectState = ObjectState.Added, SeasonId = season.ID, RoundNumber = round, HomeClubId = home.ID, AwayClubId = away.ID, StatusId = statusId, HomeScore = homeScore, AwayScore = awayScore, Start = new DateTime(2023, 8, round, 18, 30, 0) };
            repository.SaveMatch(match);
            return match;
        }

        [Fact]
        public void Countries_clubs_leagues_and_seasons_are_saved_and_listed_with_their_parents()
        {
            var country = NewCountry();
            var club = NewClub(country, "Club");
            var season = NewSeason();

            Assert.Contains(repository.GetCountries(true), t => t.ID == country.ID);
            // Passing true still loads each club's Country, since its name is read here.
            Assert.Equal(country.Name, repository.GetClubs(true).Single(t => t.ID == club.ID).Country.Name);
            Assert.Contains(repository.GetLeagues(true), t => t.ID == season.LeagueId && t.Country != null);
            Assert.Contains(repository.GetSeasons(true), t => t.ID == season.ID);
            Assert.Equal("2023/24", repository.GetSeasonById(season.ID).ToString());
            Assert.NotNull(repository.GetSeasonById(season.ID).League.Country);

            // As the edit windows do: a loaded row gets only a new parent id.
            var other = NewCountry();
            var loadedClub = repository.GetClubs(false).Single(t => t.ID == club.ID);
            (loadedClub.ObjectState, loadedClub.CountryId) = (ObjectState.Modified, other.ID);
            repository.SaveClub(loadedClub);
            var loadedLeague = repository.GetLeagues(false).Single(t => t.ID == season.LeagueId);
            (loadedLeague.ObjectState, loadedLeague.CountryId) = (ObjectState.Modified, other.ID);
            repository.SaveLeague(loadedLeague);
            var loadedSeason = repository.GetSeasons(false).Single(t => t.ID == season.ID);
            (loadedSeason.ObjectState, loadedSeason.LeagueId) = (ObjectState.Modified, NewSeason().LeagueId);
            repository.SaveSeason(loadedSeason);

            Assert.Equal(other.Name, repository.GetClubs(false).Single(t => t.ID == club.ID).Country.Name);
            Assert.Equal(other.ID, repository.GetLeagues(false).Single(t => t.ID == season.LeagueId).CountryId);
            // The season is moved to the league of a newly made season, so its league id must
            // differ from the one it was saved with.
            Assert.NotEqual(season.LeagueId, repository.GetSeasonById(season.ID).LeagueId);
        }

        [Fact]
        public void Matches_are_saved_edited_deleted_and_give_the_highest_finished_round()
        {
            var country = NewCountry();
            var home = NewClub(country, "Home");
            var away = NewClub(country, "Away");
            var season = NewSeason();
            // A season with no matches gives 1, not 0.
            Assert.Equal(1, repository.GetMaxRoundNumber(season.ID));

            NewMatch(season, 1, home, away, 1, 0);
            NewMatch(season, 2, away, home, 2, 2);
            var scheduled = NewMatch(season, 3, home, away, 0, 0, 1);
            // Rounds 1 and 2 are finished (status 3) while round 3 is scheduled (status 1), so the
            // highest finished round is 2.
            Assert.Equal(2, repository.GetMaxRoundNumber(season.ID));

            var match = repository.GetMatches(season.ID, 3).Single();
            Assert.Equal("Scheduled", match.Status.Name);
            Assert.Equal(home.Name, match.HomeClub.Name);
            // sStartDateTime formats day.month.year hours:minutes, so 3 Aug 2023 18:30 reads
            // "03.08.2023 18:30".
            Assert.Equal("03.08.2023 18:30", match.sStartDateTime);
            match.ObjectState = ObjectState.Modified;
            match.StatusId = 3;
            repository.SaveMatch(match);
            // Setting status 3 on the loaded round 3 match makes it finished, and the highest
            // finished round rises to 3.
            Assert.Equal(3, repository.GetMaxRoundNumber(season.ID));

            // The deletion goes through the instance NewMatch returned, not the one loaded from
            // the repository.
            scheduled.ObjectState = ObjectState.Deleted;
            repository.SaveMatch(scheduled);
            Assert.Empty(repository.GetMatches(season.ID, 3));
        }

        [Fact]
        public void Standings_count_finished_matches_with_a_score_up_to_the_round()
        {
            var country = NewCountry();
            var a = NewClub(country, "A");
            var b = NewClub(country, "B");
            var c = NewClub(country, "C");
            var season = NewSeason();
            NewMatch(season, 1, a, b, 3, 1);
            NewMatch(season, 2, c, a, 1, 1);
            // Saved as Finished with both score boxes empty: D's only match, counted for nobody.
            NewMatch(season, 2, NewClub(country, "D"), a, null, null);
            NewMatch(season, 2, b, c, 0, 0, 1);
            NewMatch(season, 3, b, a, 5, 0);

            // Worked through for round 2: A beat B 3:1 and drew C 1:1, so A has 2 matches, 1 win,
            // 1 tie, goals 4:2, difference 2 and 3+1 = 4 points. C has 1 tie at 1:1 and 1 point,
            // and B has 1 loss at 1:3 and 0 points. The match without scores, the scheduled B–C
            // match and the round 3 match are left out.
            var standings = repository.GetStandings(season.ID, 2);

            Assert.Equal(new[] { a.Name, c.Name, b.Name }, standings.Select(t => t.ClubName));
            var first = standings[0];
            // Every numeric standings column comes back as a long, hence the L suffixes.
            Assert.Equal((1L, 2L, 1L, 1L, 0L, "4:2", 2L, 4L), (first.Rank, first.Matches, first.Wins, first.Ties, first.Losses, first.Score, first.ScoreDiff, first.Points));
            Assert.Equal("A.png", first.ClubLogo);
        }

        [Fact]
        public void League_option_and_its_mappings_are_saved_per_season_and_type()
        {
            var season = NewSeason();
            // With no option saved for the season and export type, the getter returns null rather
            // than throwing.
            Assert.Null(repository.GetLeagueOption(season.ID, 3));
            repository.SaveLeagueOption(new LeagueOption { ObjectState = ObjectState.Added, SeasonId = season.ID, ExportTypeId = 3, TemplateId = "t", RowTemplateId = "r", RowsContainerField = "rows" });

            var option = repository.GetLeagueOption(season.ID, 3);
            option.ObjectState = ObjectState.Modified;
            option.PageSize = 10;
            repository.SaveLeagueOption(option);
            Assert.Equal(10, repository.GetLeagueOption(season.ID, 3).PageSize);

            repository.SaveMappings(new List<LeagueOptionMapping> {
                new LeagueOptionMapping { ObjectState = ObjectState.Added, LeagueOptionId = option.ID, MappingTypeId = 1, FieldName = "title", FieldTypeId = 1, ColumnName = "Table" },
                new LeagueOptionMapping { ObjectState = ObjectState.Added, LeagueOptionId = option.ID, MappingTypeId = 2, FieldName = "club", FieldTypeId = 1, ColumnName = "ClubName" } });
            // Mappings are read by option and by mapping type, so type 2 returns only the row
            // mapping.
            var row = repository.GetMappings(option.ID, 2).Single();
            row.ObjectState = ObjectState.Modified;
            row.ColumnName = "Points";
            var header = repository.GetMappings(option.ID, 1).Single();
            header.ObjectState = ObjectState.Deleted;
            // One SaveMappings call applies both a change and a deletion, following each row's
            // ObjectState.
            repository.SaveMappings(new List<LeagueOptionMapping> { row, header });

            Assert.Equal("Points", repository.GetMappings(option.ID, 2).Single().ColumnName);
            Assert.Empty(repository.GetMappings(option.ID, 1));
        }
    }
}

/*
 * Imports finished matches from a JSON file whose "matches" array holds the start date, start
 * time, home and away club names, and score. Each entry becomes a new Match in the given season
 * and round. Clubs are resolved by exact name against a club list loaded once at the start.
 * Matches are saved one at a time, so a failing entry stops the loop with the earlier matches
 * already stored.
 */
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Infrastructure;
using PelnoVex.Shared.Repository;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;

namespace PelnoVex.Shared.Services
{
    public class ImportService
    {
        private readonly LeagueRepository repository = new LeagueRepository();

        public void ImportMatches(string path, int seasonId, int roundNumber)
        {
            var clubs = repository.GetClubs(false);
            var json = File.ReadAllText(path);
            JObject o = JObject.Parse(json);

            JToken matches = o["matches"];

            // A file without a "matches" key imports nothing.
            if (matches != null)
            {
                foreach (JToken match in matches)
                {
                    // Dates and times are cut at fixed positions, ignoring separators.
                    // "05.09.2021" gives day 5, month 9, year 2021, and "18:30" gives 18 and 30.
                    int day = Convert.ToInt32(match["startDate"].ToString().Substring(0, 2));
                    int month = Convert.ToInt32(match["startDate"].ToString().Substring(3, 2));
                    int year = Convert.ToInt32(match["startDate"].ToString().Substring(6, 4));
                    int hour = Convert.ToInt32(match["startTime"].ToString().Substring(0, 2));
                    int minute = Convert.ToInt32(match["startTime"].ToString().Substring(3, 2));

                    var start = new DateTime(year, month, day, hour, minute, 0);

                    // Single throws when no club, or more than one club, has the given name, and
                    // that ends the import at this match.
                    var dbMatch = new Match()
                    {
                        ObjectState = ObjectState.Added,
                        SeasonId = seasonId,
                        RoundNumber = roundNumber,
                        HomeClubId = clubs.Single(t => t.Name == match["home"]["name"].ToString()).ID,
                        AwayClubId = clubs.Single(t => t.Name == match["away"]["name"].ToString()).ID,
                        HomeScore = Convert.ToInt32(match["score"]["home"]),
                        AwayScore = Convert.ToInt32(match["score"]["away"]),
                        Start = start,
                        StatusId = 3
                    };

                    repository.SaveMatch(dbMatch);
                }
            }
        }
    }
}

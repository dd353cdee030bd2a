/*
 * Reads and writes league data (countries, clubs, leagues, seasons, matches, export options and
 * their mappings) through Entity Framework over SQLite. Every method opens its own PelnoVexContext
 * and disposes it before returning. Entities handed back are therefore no longer tracked and carry
 * only the navigation properties named in Include. Save methods take such a detached entity and
 * clear any loaded parents. They then attach it to a fresh context, pass it to SyncObjectState and
 * call SaveChanges. Standings are the one read done with raw SQL, which is loaded from a text
 * file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using PelnoVex.Shared.Context;
using PelnoVex.Shared.Entities;
using System.IO;
using System.Data.SQLite;

namespace PelnoVex.Shared.Repository
{
    public class LeagueRepository
    {
        /// <summary>
        /// With onlyActive false, inactive countries are returned too; either way the list is
        /// ordered by Name.
        /// </summary>
        public List<Country> GetCountries(bool onlyActive)
        {
            using (var context = new PelnoVexContext())
            {
                var query = context.Countries.AsQueryable();
                if (onlyActive)
                {
                    query = query.Where(t => t.IsActive == true);
                }
                return query.OrderBy(t => t.Name).ToList();
            }
        }
        
        /// <summary>
        /// The country must arrive detached, as GetCountries returns it, because it is attached to
        /// a new context before SyncObjectState and SaveChanges act on it.
        /// </summary>
        public void SaveCountry(Country country)
        {
            using (var context = new PelnoVexContext())
            {
                context.Countries.Attach(country);
                context.SyncObjectState(country);
                context.SaveChanges();
            }
        }

        public List<Club> GetClubs(bool onlyActive)
        {
            using (var context = new PelnoVexContext())
            {
                // Country is loaded here because callers use the clubs after the context is
                // disposed, and the sort also reads it.
                var query = context.Clubs.Include(t => t.Country).AsQueryable();
                if (onlyActive)
                {
                    query = query.Where(t => t.IsActive == true);
                }
                return query.OrderBy(t => t.Country.Name).ThenBy(t => t.Name).ToList();
            }
        }
        
        public void SaveClub(Club club)
        {
            // As in SaveMatch: a loaded parent would be attached too and clash with a changed
            // foreign key, so only the key is saved. SaveLeague and SaveSeason do the same.
            club.Country = null;
            using (var context = new PelnoVexContext())
            {
                context.Clubs.Attach(club);
                context.SyncObjectState(club);
                context.SaveChanges();
            }
        }

        public List<League> GetLeagues(bool onlyActive)
        {
            using (var context = new PelnoVexContext())
            {
                var query = context.Leagues.Include(t => t.Country).AsQueryable();
                if (onlyActive)
                {
                    query = query.Where(t => t.IsActive == true);
                }
                return query.OrderBy(t => t.Country.Name).ThenBy(t => t.Name).ToList();
            }
        }
        
        public void SaveLeague(League league)
        {
            league.Country = null;
            using (var context = new PelnoVexContext())
            {
                context.Leagues.Attach(league);
                context.SyncObjectState(league);
                context.SaveChanges();
            }
        }

        public List<Season> GetSeasons(bool onlyActive)
        {
            using (var context = new PelnoVexContext())
            {
                // Including League.Country loads both the league and its country, which the
                // three-level sort by country, league and starting year needs.
                var query = context.Seasons.Include(t => t.League.Country).AsQueryable();
                if (onlyActive)
                {
                    query = query.Where(t => t.IsActive == true);
                }
                return query.OrderBy(t => t.League.Country.Name).ThenBy(t => t.League.Name).ThenBy(t => t.YearFrom).ToList();
            }
        }
        
        public Season GetSeasonById(int id)
        {
            using (var context = new PelnoVexContext())
            {
                // Single throws if no season has this id, so callers must pass an existing one.
                return context.Seasons.Include(t => t.League.Country).Single(t => t.ID == id);
            }
        }

        public void SaveSeason(Season season)
        {
            season.League = null;
            using (var context = new PelnoVexContext())
            {
                context.Seasons.Attach(season);
                context.SyncObjectState(season);
                context.SaveChanges();
            }
        }
        
        public List<MatchStatus> GetMatchStatuses()
        {
            using (var context = new PelnoVexContext())
            {
                // Only active statuses are returned, and unlike the other lists, they come in no
                // set order.
                return context.MatchStatuses.Where(t => t.IsActive == true).ToList();
            }
        }

        public int GetMaxRoundNumber(int seasonId)
        {
            using (var context = new PelnoVexContext())
            {
                // Only matches with StatusId 3 count. For example, such matches in rounds 1, 2 and
                // 4 give 4, and a season with none of them gives 1.
                List<Match> list = context.Matches.Where(t => t.SeasonId == seasonId && t.StatusId == 3).ToList();
                return list?.Count > 0 ? list.Max(t => t.RoundNumber) : 1;
            }
        }
        
        public List<Match> GetMatches(int seasonId, int roundNumber)
        {
            using (var context = new PelnoVexContext())
            {
                // Home club, away club and status are loaded so callers can read them after the
                // context closes; SaveMatch clears them again before writing.
                return context.Matches.Where(t => t.SeasonId == seasonId && t.RoundNumber == roundNumber).Include(t => t.HomeClub).Include(t => t.AwayClub).Include(t => t.Status).ToList();
            }
        }
        
        public void SaveMatch(Match match)
        {
            // The caller's match object loses these loaded references as a side effect of saving.
            match.HomeClub = null;
            match.AwayClub = null;
            match.Status = null;
            
            using (var context = new PelnoVexContext())
            {
                context.Matches.Attach(match);
                context.SyncObjectState(match);
                context.SaveChanges();
            }
        }
        
        public LeagueOption GetLeagueOption(int seasonId, int exportTypeId)
        {
            using (var context = new PelnoVexContext())
            {
                // Returns null when the season has no option for this export type, and throws if
                // more than one row matches.
                return context.LeagueOptions.SingleOrDefault(t => t.SeasonId == seasonId && t.ExportTypeId == exportTypeId);
            }
        }

        public void SaveLeagueOption(LeagueOption leagueOption)
        {
            using (var context = new PelnoVexContext())
            {
                context.LeagueOptions.Attach(leagueOption);
                context.SyncObjectState(leagueOption);
                context.SaveChanges();
            }
        }

        public List<Standing> GetStandings(int seasonId, int roundNumber)
        {
            // The SQL is read from standings.txt on every call, resolved against the process's
            // current directory. It must use parameters named SeasonId and RoundNumber and return
            // columns matching Standing's properties.
            string sqlText = File.ReadAllText("standings.txt");
            using (var context = new PelnoVexContext())
            {
                return context.Database.SqlQuery<Standing>(sqlText, new SQLiteParameter("SeasonId", seasonId), new SQLiteParameter("RoundNumber", roundNumber)).ToList();
            }
        }
        
        public List<LeagueOptionMapping> GetMappings(int leagueOptionId, int mappingTypeId)
        {
            using (var context = new PelnoVexContext())
            {
                // Both the option id and the mapping type must match for a mapping to be returned.
                return context.LeagueOptionMappings.Where(t => t.LeagueOptionId == leagueOptionId && t.MappingTypeId == mappingTypeId).ToList();
            }
        }

        public void SaveMappings(List<LeagueOptionMapping> items)
        {
            using (var context = new PelnoVexContext())
            {
                // All items go into one context and are written by a single SaveChanges, so they
                // succeed or fail together. An empty list saves nothing.
                foreach (var item in items)
                {
                    context.LeagueOptionMappings.Attach(item);
                    context.SyncObjectState(item);
                }
                context.SaveChanges();
            }
        }
    }
}

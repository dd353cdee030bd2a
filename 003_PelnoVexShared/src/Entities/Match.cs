/*
 * Maps one match of a season: round number, home and away clubs, status and start time. The two
 * scores are nullable, so a match can be stored without a result.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Shared.Entities
{
    [Table("match")]
    public class Match : ObjectBase
    {
        [Column("id")]
        public int ID { get; set; }

        [Column("season_id")]
        public int SeasonId { get; set; }

        [Column("round_number")]
        public int RoundNumber { get; set; }

        [Column("home_club_id")]
        public int HomeClubId { get; set; }

        public Club HomeClub { get; set; }

        [Column("away_club_id")]
        public int AwayClubId { get; set; }

        public Club AwayClub { get; set; }

        [Column("status_id")]
        public int StatusId { get; set; }

        public MatchStatus Status { get; set; }

        [Column("home_score")]
        public int? HomeScore { get; set; }

        [Column("away_score")]
        public int? AwayScore { get; set; }

        [Column("start")]
        public DateTime Start { get; set; }

        /// <summary>
        /// The s properties format Start with fixed patterns: day and month are two digits with
        /// literal dots, and the hour uses the 24-hour clock. The colon is the current culture's
        /// time separator, so it can differ on machines with other settings. sStartDate drops the
        /// year, and sStartDateTime joins the long date and the time with a space.
        /// </summary>
        public string sStartDateTime => Start.ToString("dd.MM.yyyy HH:mm");

        public string sStartTime => Start.ToString("HH:mm");

        public string sStartDate => Start.ToString("dd.MM.");

        public string sStartDateLong => Start.ToString("dd.MM.yyyy");
    }
}

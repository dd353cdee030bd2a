/*
 * Maps a club of one country, identified by CountryId. A club takes part in matches in two roles,
 * so it has two match collections.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Shared.Entities
{
    [Table("club")]
    public class Club : ObjectBase
    {
        [Column("id")]
        public int ID { get; set; }

        [Column("club_name")]
        public string Name { get; set; }

        [Column("image_path")]
        public string ImagePath { get; set; }

        [Column("is_active")]
        public bool IsActive { get; set; }

        [Column("country_id")]
        public int CountryId { get; set; }

        public Country Country { get; set; }

        /// <summary>
        /// MatchesHome and MatchesAway are separate because Match keeps one key for the home side
        /// (HomeClubId) and one for the away side (AwayClubId).
        /// </summary>
        public ICollection<Match> MatchesHome { get; set; }

        public ICollection<Match> MatchesAway { get; set; }

        public override string ToString() => Name;
    }
}

/*
 * Maps a season of a league, with a start year and an optional end year. ToString prints only
 * YearFrom when YearTo is missing or equal to it. Otherwise it adds YearTo modulo 100, padded to
 * two digits, so 1999 to 2000 gives "1999/00".
 */
using System.ComponentModel.DataAnnotations.Schema;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Shared.Entities
{
    [Table("season")]
    public class Season : ObjectBase
    {
        [Column("id")]
        public int ID { get; set; }

        [Column("league_id")]
        public int LeagueId { get; set; }

        public League League { get; set; }

        [Column("year_from")]
        public int YearFrom { get; set; }

        [Column("year_to")]
        public int? YearTo { get; set; }

        [Column("is_active")]
        public bool IsActive { get; set; }

        /// <summary>
        /// For example "2023/24", or "2023" for a season within one year.
        /// </summary>
        public override string ToString() => YearTo.HasValue && YearTo != YearFrom ? $"{YearFrom}/{YearTo % 100:00}" : $"{YearFrom}";
    }
}

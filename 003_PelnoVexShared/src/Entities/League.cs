/*
 * Maps a league, which belongs to one country through CountryId. Seasons holds its seasons, and
 * each Season links back through LeagueId. ToString returns the name.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Shared.Entities
{
    [Table("league")]
    public class League : ObjectBase
    {
        [Column("id")]
        public int ID { get; set; }

        [Column("league_name")]
        public string Name { get; set; }

        [Column("is_active")]
        public bool IsActive { get; set; }

        [Column("country_id")]
        public int CountryId { get; set; }

        public Country Country { get; set; }

        public ICollection<Season> Seasons { get; set; }

        public override string ToString() => Name;
    }
}

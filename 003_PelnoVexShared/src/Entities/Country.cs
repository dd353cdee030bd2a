/*
 * Maps a country. Clubs and leagues each point at a country through their own CountryId, and
 * ToString gives the name wherever a country is turned into text.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Shared.Entities
{
    [Table("country")]
    public class Country : ObjectBase
    {
        [Column("id")]
        public int ID { get; set; }

        [Column("country_name")]
        public string Name { get; set; }

        [Column("is_active")]
        public bool IsActive { get; set; }

        public ICollection<Club> Clubs { get; set; }

        public ICollection<League> Leagues { get; set; }

        public override string ToString() => Name;
    }
}

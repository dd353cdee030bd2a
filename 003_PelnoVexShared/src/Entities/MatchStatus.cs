/*
 * Maps a match status. Each Match refers to one status through StatusId, and Matches holds the
 * matches that have it. ToString returns the name.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Shared.Entities
{
    [Table("match_status")]
    public class MatchStatus : ObjectBase
    {
        [Column("id")]
        public int ID { get; set; }

        [Column("match_status_name")]
        public string Name { get; set; }

        [Column("is_active")]
        public bool IsActive { get; set; }

        public ICollection<Match> Matches { get; set; }

        public override string ToString() => Name;
    }
}

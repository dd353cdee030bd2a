/*
 * Maps a unit type, a name with an integer ID that Template refers to through its nullable
 * UnitTypeId.
 */
using System.ComponentModel.DataAnnotations.Schema;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Shared.Entities
{
    [Table("unit_type")]
    public class UnitType : ObjectBase
    {
        [Column("id")]
        public int ID { get; set; }

        [Column("unit_type_name")]
        public string Name { get; set; }
    }
}

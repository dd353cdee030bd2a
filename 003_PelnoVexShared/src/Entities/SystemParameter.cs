/*
 * Maps a named system setting. Value is always a string, so any typed use must convert it.
 */
using System.ComponentModel.DataAnnotations.Schema;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Shared.Entities
{
    [Table("system_parameter")]
    public class SystemParameter : ObjectBase
    {
        [Column("id")]
        public int ID { get; set; }

        [Column("system_parameter_name")]
        public string Name { get; set; }

        [Column("value")]
        public string Value { get; set; }
    }
}

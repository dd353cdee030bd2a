using System.ComponentModel.DataAnnotations.Schema;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Shared.Entities
{
    [Table("league_option_mapping")]
    public class LeagueOptionMapping : ObjectBase
    {
        [Column("id")]
        public int ID { get; set; }

        [Column("league_option_id")]
        public int LeagueOptionId { get; set; }

        [Column("mapping_type_id")]
        public int MappingTypeId { get; set; }

        [Column("field_name")]
        public string FieldName { get; set; }

        [Column("field_type_id")]
        public int? FieldTypeId { get; set; }

        /// <summary>
        /// A literal value for a document mapping, a data column for row and group mappings.
        /// </summary>
        [Column("column_name")]
        public string ColumnName { get; set; }

        public bool IsImage => FieldTypeId == (int)Enums.FieldType.Image;
    }
}

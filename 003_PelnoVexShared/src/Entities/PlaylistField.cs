/*
 * Maps one named value of a playlist item, with a nullable field type and a hidden flag.
 */
using System.ComponentModel.DataAnnotations.Schema;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Shared.Entities
{
    [Table("playlist_field")]
    public class PlaylistField : ObjectBase
    {
        [Column("id")]
        public int ID { get; set; }

        [Column("playlist_item_id")]
        public int PlaylistItemId { get; set; }

        public PlaylistItem PlaylistItem { get; set; }

        [Column("field_name")]
        public string FieldName { get; set; }

        [Column("field_value")]
        public string FieldValue { get; set; }

        [Column("field_type_id")]
        public int? FieldTypeId { get; set; }

        [Column("is_hidden")]
        public bool IsHidden { get; set; }

        /// <summary>
        /// True only when FieldTypeId is set and equals Enums.FieldType.Image. A null type compares
        /// as false, so an untyped field never counts as an image.
        /// </summary>
        public bool IsImage => FieldTypeId == (int)Enums.FieldType.Image;
    }
}

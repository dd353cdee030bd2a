/*
 * Maps a field name and value attached to a playlist item for one phase, through PlaylistItemId
 * and PhaseId. Unlike PlaylistField, it has no type and no hidden flag.
 */
using System.ComponentModel.DataAnnotations.Schema;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Shared.Entities
{
    [Table("playlist_probel")]
    public class PlaylistProbel : ObjectBase
    {
        [Column("id")]
        public int ID { get; set; }

        [Column("playlist_item_id")]
        public int PlaylistItemId { get; set; }

        public PlaylistItem PlaylistItem { get; set; }

        [Column("phase_id")]
        public int PhaseId { get; set; }

        [Column("field_name")]
        public string FieldName { get; set; }

        [Column("field_value")]
        public string FieldValue { get; set; }
    }
}

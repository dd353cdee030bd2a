/*
 * Maps an external template, with a file name, an optional duration and its field names held
 * together in the single Fields string rather than as separate rows. Its string ID shares
 * PlaylistItem.TemplateId with Template.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Shared.Entities
{
    [Table("template_external")]
    public class TemplateExternal : ObjectBase
    {
        [Column("id")]
        public string ID { get; set; }

        [Column("template_external_name")]
        public string Name { get; set; }

        [Column("file_name")]
        public string FileName { get; set; }

        [Column("duration")]
        public int? Duration { get; set; }

        /// <summary>
        /// Comma-separated field names.
        /// </summary>
        [Column("fields")]
        public string Fields { get; set; }

        [Column("is_active")]
        public bool IsActive { get; set; }

        public ICollection<PlaylistItem> Playlists { get; set; }

        public override string ToString() => Name;
    }
}

/*
 * Maps a named playlist with a shortcut string and an active flag. Its entries are the
 * PlaylistItem rows in PlaylistItems, each pointing back through PlaylistId. ToString returns the
 * name.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Shared.Entities
{
    [Table("playlist")]
    public class Playlist : ObjectBase
    {
        [Column("id")]
        public int ID { get; set; }

        [Column("playlist_name")]
        public string Name { get; set; }

        [Column("shortcut")]
        public string Shortcut { get; set; }

        [Column("is_active")]
        public bool IsActive { get; set; }

        public ICollection<PlaylistItem> PlaylistItems { get; set; }

        public override string ToString() => Name;
    }
}

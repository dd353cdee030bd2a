using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Shared.Entities
{
    [Table("channel_config")]
    public class ChannelConfig : ObjectBase
    {
        [Column("id")]
        public int ID { get; set; }

        [Column("channel_config_name")]
        public string Name { get; set; }

        [Column("is_active")]
        public bool IsActive { get; set; }

        [Column("server_adress")]
        public string ServerAdress { get; set; }

        [Column("server_port")]
        public int ServerPort { get; set; }

        [Column("server_channel")]
        public int ServerChannel { get; set; }

        [Column("templates_folder_path")]
        public string TemplatesFolderPath { get; set; }

        [Column("templates_folder_server_path")]
        public string TemplatesFolderServerPath { get; set; }

        /// <summary>
        /// Whether the CasparCG server answered the last status check; kept in memory only.
        /// </summary>
        public bool IsConnected { get; set; }

        /// <summary>
        /// Holds the playlist items that play on this channel.
        /// </summary>
        public ICollection<PlaylistItem> Playlists { get; set; }

        public override string ToString() => Name;
    }
}

/*
 * Maps a data source row with two groups of columns: file settings (path, header row, delimiter,
 * tab) and database settings (server, port, name, user, password, query). The linked
 * DataSourceType carries IsFile and IsDatabase flags that tell the kinds apart.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Shared.Entities
{
    [Table("data_source")]
    public class DataSource : ObjectBase
    {
        [Column("id")]
        public int ID { get; set; }

        [Column("data_source_name")]
        public string Name { get; set; }

        [Column("is_active")]
        public bool IsActive { get; set; }

        [Column("type_id")]
        public int TypeId { get; set; }

        public DataSourceType DataSourceType { get; set; }

        [Column("file_path")]
        public string FilePath { get; set; }

        /// <summary>
        /// Nullable, like DatabasePort, so a row can leave this group empty; the string columns of
        /// either group can simply stay null.
        /// </summary>
        [Column("file_has_header_row")]
        public bool? FileHasHeaderRow { get; set; }

        [Column("file_field_delimiter")]
        public string FileFieldDelimiter { get; set; }

        [Column("file_tab")]
        public string FileTab { get; set; }

        [Column("database_server")]
        public string DatabaseServer { get; set; }

        [Column("database_port")]
        public int? DatabasePort { get; set; }

        [Column("database_name")]
        public string DatabaseName { get; set; }

        [Column("database_user")]
        public string DatabaseUser { get; set; }

        [Column("database_password")]
        public string DatabasePassword { get; set; }

        [Column("database_query")]
        public string DatabaseQuery { get; set; }

        /// <summary>
        /// The playlist items that read from this source through their nullable DataSourceId.
        /// </summary>
        public ICollection<PlaylistItem> Playlists { get; set; }

        public override string ToString() => Name;
    }
}

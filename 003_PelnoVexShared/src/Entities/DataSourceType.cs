/*
 * Maps a kind of data source. Each kind carries two independent flags, IsFile and IsDatabase, and
 * DataSources lists the sources of that kind. ToString returns the name.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Shared.Entities
{
    [Table("data_source_type")]
    public class DataSourceType : ObjectBase
    {
        [Column("id")]
        public int ID { get; set; }

        [Column("data_source_type_name")]
        public string Name { get; set; }

        [Column("is_file")]
        public bool IsFile { get; set; }

        [Column("is_database")]
        public bool IsDatabase { get; set; }

        public ICollection<DataSource> DataSources { get; set; }

        public override string ToString() => Name;
    }
}

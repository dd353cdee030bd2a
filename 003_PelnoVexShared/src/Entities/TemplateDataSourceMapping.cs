/*
 * Pairs a template field with a data source column: FieldName of the template in TemplateId goes
 * with ColumnName of the source in DataSourceId. It carries only the raw keys and no navigation
 * properties.
 */
using System.ComponentModel.DataAnnotations.Schema;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Shared.Entities
{
    [Table("template_data_source_mapping")]
    public class TemplateDataSourceMapping : ObjectBase
    {
        [Column("id")]
        public int ID { get; set; }

        /// <summary>
        /// The ID of a template or of an external template.
        /// </summary>
        [Column("template_id")]
        public string TemplateId { get; set; }

        [Column("data_source_id")]
        public int DataSourceId { get; set; }

        [Column("field_name")]
        public string FieldName { get; set; }

        [Column("column_name")]
        public string ColumnName { get; set; }
    }
}

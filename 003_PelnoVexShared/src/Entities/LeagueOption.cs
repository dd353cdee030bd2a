/*
 * Maps the options of one export for a season, keyed by SeasonId and ExportTypeId. The template
 * IDs are strings, matching the string ID of Template, while the other keys are integers.
 */
using System.ComponentModel.DataAnnotations.Schema;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Shared.Entities
{
    [Table("league_option")]
    public class LeagueOption : ObjectBase
    {
        [Column("id")]
        public int ID { get; set; }

        [Column("season_id")]
        public int SeasonId { get; set; }

        [Column("export_type_id")]
        public int ExportTypeId { get; set; }

        [Column("template_id")]
        public string TemplateId { get; set; }

        [Column("rows_container_field")]
        public string RowsContainerField { get; set; }

        [Column("row_template_id")]
        public string RowTemplateId { get; set; }

        [Column("alter_row_template_id")]
        public string AlterRowTemplateId { get; set; }

        [Column("group_template_id")]
        public string GroupTemplateId { get; set; }

        /// <summary>
        /// Nullable, so an export can be stored without a page size.
        /// </summary>
        [Column("page_size")]
        public int? PageSize { get; set; }
    }
}

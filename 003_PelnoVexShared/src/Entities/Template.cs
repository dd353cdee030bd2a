/*
 * Maps a template made of items, with a file name, a required font and an optional duration. Its
 * layout settings are all nullable: unit and align type, align margin, side margins, other margin
 * and font size. Modules starts as an empty list, so modules can be added to a new template before
 * it is saved.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Shared.Entities
{
    [Table("template")]
    public class Template : ObjectBase
    {
        public Template()
        {
            Modules = new List<Module>();
        }

        /// <summary>
        /// A string key, where most tables use integers; PlaylistItem.TemplateId and
        /// TemplateItem.TemplateId are strings to match it.
        /// </summary>
        [Column("id")]
        public string ID { get; set; }

        [Column("template_name")]
        public string Name { get; set; }

        [Column("file_name")]
        public string FileName { get; set; }

        [Column("is_active")]
        public bool IsActive { get; set; }

        /// <summary>
        /// Not nullable, so every template must name a font row.
        /// </summary>
        [Column("font_id")]
        public int FontId { get; set; }

        public Font Font { get; set; }

        /// <summary>
        /// Milliseconds after which the template stops; none plays until stopped.
        /// </summary>
        [Column("duration")]
        public int? Duration { get; set; }

        [Column("unit_type_id")]
        public int? UnitTypeId { get; set; }

        [Column("align_type_id")]
        public int? AlignTypeId { get; set; }

        [Column("align_margin")]
        public int? AlignMargin { get; set; }

        [Column("left_margin")]
        public int? LeftMargin { get; set; }

        [Column("right_margin")]
        public int? RightMargin { get; set; }

        [Column("other_margin")]
        public int? OtherMargin { get; set; }

        [Column("font_size")]
        public int? FontSize { get; set; }

        public List<Module> Modules { get; set; }

        public ICollection<PlaylistItem> Playlists { get; set; }

        public override string ToString() => Name;
    }
}

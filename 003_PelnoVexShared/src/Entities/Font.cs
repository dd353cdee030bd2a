/*
 * Maps a font with its HTML value and font file path. Every template names one font through its
 * required FontId, and Templates lists those templates.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Shared.Entities
{
    [Table("font")]
    public class Font : ObjectBase
    {
        [Column("id")]
        public int ID { get; set; }

        [Column("font_name")]
        public string Name { get; set; }

        [Column("html_value")]
        public string HtmlValue { get; set; }

        [Column("file_path")]
        public string FilePath { get; set; }

        [Column("is_active")]
        public bool IsActive { get; set; }

        public ICollection<Template> Templates { get; set; }
    }
}

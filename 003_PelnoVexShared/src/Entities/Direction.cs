/*
 * Maps a layout direction that template items reference through their nullable DirectionId.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Shared.Entities
{
    [Table("direction")]
    public class Direction : ObjectBase
    {
        [Column("id")]
        public int ID { get; set; }

        [Column("direction_name")]
        public string Name { get; set; }

        [Column("is_active")]
        public bool IsActive { get; set; }

        /// <summary>
        /// The CSS flex-direction value.
        /// </summary>
        [Column("html_value")]
        public string HtmlValue { get; set; }

        /// <summary>
        /// A separate stored flag beside HtmlValue; nothing in this class derives one from the
        /// other, so both must be set to agree.
        /// </summary>
        [Column("is_reverse")]
        public bool IsReverse { get; set; }

        public ICollection<TemplateItem> TemplateItems { get; set; }
    }
}

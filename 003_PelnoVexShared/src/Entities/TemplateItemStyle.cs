/*
 * Holds one property name and value for a template item, keyed by a string ID and linked through
 * TemplateItemId. A template item keeps these rows in ItemStyles.
 */
using System.ComponentModel.DataAnnotations.Schema;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Shared.Entities
{
    [Table("template_item_style")]
    public class TemplateItemStyle : ObjectBase
    {
        [Column("id")]
        public string ID { get; set; }

        [Column("template_item_id")]
        public string TemplateItemId { get; set; }

        public TemplateItem TemplateItem { get; set; }

        [Column("property_name")]
        public string PropertyName { get; set; }

        [Column("property_value")]
        public string PropertyValue { get; set; }

        /// <summary>
        /// The editor preset that wrote this style; null for a free style.
        /// </summary>
        [Column("preset")]
        public string Preset { get; set; }

        /// <summary>
        /// True for any non-empty Preset. An empty string counts as a free style, the same as null.
        /// </summary>
        public bool IsPreset => !string.IsNullOrEmpty(Preset);
    }
}

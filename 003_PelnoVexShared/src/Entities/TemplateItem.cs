/*
 * Maps one element of a template, placed among the template's items by ParentId and Order. An item
 * may carry a field name and type, a layout direction, a weight and literal text. Its styles and
 * animations are child rows, and the constructor starts both lists empty. FieldNameLower and
 * ScriptId return null when their source is null, and ScriptId turns "a1-b2" into "a1b2".
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Shared.Entities
{
    [Table("template_item")]
    public class TemplateItem : ObjectBase
    {
        public TemplateItem()
        {
            ItemStyles = new List<TemplateItemStyle>();
            ItemAnimations = new List<TemplateItemAnimation>();
        }

        [Column("id")]
        public string ID { get; set; }

        [Column("template_id")]
        public string TemplateId { get; set; }

        [Column("parent_id")]
        public string ParentId { get; set; }

        [Column("item_order")]
        public int Order { get; set; }

        [Column("template_item_name")]
        public string Name { get; set; }

        [Column("field_name")]
        public string FieldName { get; set; }

        [Column("field_type_id")]
        public int? FieldTypeId { get; set; }

        public FieldType FieldType { get; set; }

        [Column("direction_id")]
        public int? DirectionId { get; set; }

        public Direction Direction { get; set; }

        [Column("template_weight")]
        public int? TemplateWeight { get; set; }

        [Column("template_text")]
        public string TemplateText { get; set; }

        public List<TemplateItemStyle> ItemStyles { get; set; }

        public List<TemplateItemAnimation> ItemAnimations { get; set; }

        /// <summary>
        /// HasDirectionId and HasTemplateWeight are plain settable flags, not computed from
        /// DirectionId or TemplateWeight, so they have to be kept in step by whoever sets those
        /// values.
        /// </summary>
        public bool HasDirectionId { get; set; }

        public bool HasTemplateWeight { get; set; }

        /// <summary>
        /// IsSingle, IsCollection and IsImage compare against Enums.FieldType numbers, and a null
        /// FieldTypeId makes all three false.
        /// </summary>
        public bool IsSingle => FieldTypeId == (int)Enums.FieldType.Single;

        public bool IsCollection => FieldTypeId == (int)Enums.FieldType.Collection;

        public bool IsImage => FieldTypeId == (int)Enums.FieldType.Image;

        /// <summary>
        /// Prefix of the script variables that hold a collection field's lines.
        /// </summary>
        public string FieldNameLower => FieldName?.ToLower();

        /// <summary>
        /// The ID without dashes, usable in CSS class names and script identifiers.
        /// </summary>
        public string ScriptId => ID?.Replace("-", string.Empty);
    }
}

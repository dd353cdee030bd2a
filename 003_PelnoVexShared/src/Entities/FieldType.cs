/*
 * Maps the kinds of field a template item can have. TemplateItem compares its FieldTypeId with
 * Enums.FieldType numbers, so the IDs in this table must equal those enum values.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Shared.Entities
{
    [Table("field_type")]
    public class FieldType : ObjectBase
    {
        [Column("id")]
        public int ID { get; set; }

        [Column("field_type_name")]
        public string Name { get; set; }

        [Column("is_active")]
        public bool IsActive { get; set; }

        public ICollection<TemplateItem> TemplateItems { get; set; }
    }
}

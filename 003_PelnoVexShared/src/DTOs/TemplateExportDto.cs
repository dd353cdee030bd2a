/*
 * Flat data shapes for a template export file. The export holds one template, its font and flat
 * lists of items, styles and animations, linked by string IDs: an item names its template and its
 * parent, and a style or animation names its item. The font is carried by name, HTML value and
 * file path rather than by an ID, and modules by their integer IDs.
 */
using System.Collections.Generic;

namespace PelnoVex.Shared.DTOs
{
    /// <summary>
    /// A template with its font, items, styles, animations and module IDs, as written to and read
    /// from an export file.
    /// </summary>
    public class TemplateExportDto
    {
        public TemplateDto Template { get; set; }
        public FontDto Font { get; set; }
        /// <summary>
        /// The lists start empty, so an export object with no items, styles, animations or modules
        /// still has lists to add to.
        /// </summary>
        public List<TemplateItemDto> Items { get; set; } = new List<TemplateItemDto>();
        public List<TemplateItemStyleDto> Styles { get; set; } = new List<TemplateItemStyleDto>();
        public List<TemplateItemAnimationDto> Animations { get; set; } = new List<TemplateItemAnimationDto>();
        public List<int> Modules { get; set; } = new List<int>();
    }

    public class TemplateDto
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string FileName { get; set; }
        public int? AlignTypeId { get; set; }
        public int? AlignMargin { get; set; }
        public int? LeftMargin { get; set; }
        public int? RightMargin { get; set; }
        public int? OtherMargin { get; set; }
        public int? UnitTypeId { get; set; }
        public int? FontSize { get; set; }
        public int? Duration { get; set; }
    }

    public class FontDto
    {
        public string Name { get; set; }
        public string HtmlValue { get; set; }
        public string FilePath { get; set; }
    }

    public class TemplateItemDto
    {
        public string ID { get; set; }
        public string TemplateId { get; set; }
        /// <summary>
        /// The tree is stored flat: each item names its parent's ID.
        /// </summary>
        public string ParentId { get; set; }
        public int Order { get; set; }
        public string Name { get; set; }
        public string FieldName { get; set; }
        public int? FieldTypeId { get; set; }
        public int? DirectionId { get; set; }
        public int? TemplateWeight { get; set; }
        public string TemplateText { get; set; }
    }

    public class TemplateItemStyleDto
    {
        public string ID { get; set; }
        public string TemplateItemId { get; set; }
        public string PropertyName { get; set; }
        public string PropertyValue { get; set; }
        public string Preset { get; set; }
    }

    public class TemplateItemAnimationDto
    {
        public string ID { get; set; }
        public string TemplateItemId { get; set; }
        /// <summary>
        /// Phase and animation are integer IDs, and duration and delay may be null.
        /// </summary>
        public int PhaseId { get; set; }
        public int AnimationId { get; set; }
        public int? Duration { get; set; }
        public int? Delay { get; set; }
    }
}

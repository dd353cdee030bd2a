/*
 * Assigns an animation to a template item for one phase, with an optional duration and delay. Its
 * ID and TemplateItemId are strings like the template item's own ID, while the phase and animation
 * keys are integers. An item holds its animations in ItemAnimations.
 */
using System.ComponentModel.DataAnnotations.Schema;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Shared.Entities
{
    [Table("template_item_animation")]
    public class TemplateItemAnimation : ObjectBase
    {
        [Column("id")]
        public string ID { get; set; }

        [Column("template_item_id")]
        public string TemplateItemId { get; set; }

        public TemplateItem TemplateItem { get; set; }

        [Column("phase_id")]
        public int PhaseId { get; set; }

        public Phase Phase { get; set; }

        [Column("animation_id")]
        public int AnimationId { get; set; }

        public Animation Animation { get; set; }

        /// <summary>
        /// Milliseconds, like Delay.
        /// </summary>
        [Column("duration")]
        public int? Duration { get; set; }

        [Column("delay")]
        public int? Delay { get; set; }
    }
}

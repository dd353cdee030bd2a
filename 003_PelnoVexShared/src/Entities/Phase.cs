/*
 * Maps an animation phase. Template item animations and playlist probel rows each carry a PhaseId
 * that points at one of these.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Shared.Entities
{
    [Table("phase")]
    public class Phase : ObjectBase
    {
        [Column("id")]
        public int ID { get; set; }

        [Column("phase_name")]
        public string Name { get; set; }

        [Column("is_active")]
        public bool IsActive { get; set; }

        public ICollection<TemplateItemAnimation> TemplateItemAnimations { get; set; }
    }
}

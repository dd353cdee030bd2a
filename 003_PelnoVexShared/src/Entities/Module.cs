/*
 * Maps a module. Templates and Template.Modules hold each other as collections, which links the
 * two tables many-to-many.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using PelnoVex.Shared.Infrastructure;

namespace PelnoVex.Shared.Entities
{
    [Table("module")]
    public class Module : ObjectBase
    {
        [Column("id")]
        public int ID { get; set; }

        [Column("module_name")]
        public string Name { get; set; }

        [Column("is_active")]
        public bool IsActive { get; set; }

        /// <summary>
        /// Unlike the mapped properties, IsChecked carries no column attribute.
        /// </summary>
        public bool IsChecked { get; set; }

        public ICollection<Template> Templates { get; set; }
    }
}
